/*
 * Builds an outgoing location check-in chatlet from a fixed JSON template whose question label can
 * be replaced. raw returns the current JSON, and replies use a form id set from outside.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Newtonsoft.Json.Linq;

namespace QuaneLin.Client
{
	using QuaneLin.Client.Interfaces;

	public class LocationChatlet:Chatlet, Message
	{
		JObject chatlet;
		private String formid;

		#region Coercions


		public Chatlet alias(String alias){
			registerForReply.Add (alias);
			return this;
		}

		public String[] getAlias(){
			return registerForReply.ToArray ();
		}

		private List<String> registerForReply = new List<String> ();
		#endregion
		#region Chatlet construction and usage

		public LocationChatlet ()
		{
			chatlet = JObject.Parse (
				"{\"imgUrl\":\"location.png\",\"type\":\"locform\",\"displayname\":\"Location\",\"xslt\":\"locform-2.7.2\",\"queslabel\":\"Please Check-in \",\"minCrv\":\"2\",\"numresp\":\"0\"}");
		}

		/// <summary>
		/// Sets or replaces queslabel and leaves the rest of the template as built.
		/// </summary>
		public LocationChatlet setQuestion (String question)
		{
			if (chatlet ["queslabel"] == null) {
				chatlet.Add ("queslabel", question);
			}
			else {
				chatlet ["queslabel"] = question;
			}

			return this;
		}

		/// <summary>
		/// formid is null until setFormId is called, and that value is what ReplyImpl receives.
		/// </summary>
		public Reply createReply ()
		{
			return new ReplyImpl (formid);
		}

		public String raw ()
		{
			return chatlet.ToString ();
		}

		public void setFormId (String formid)
		{
			this.formid = formid;
		}

		public String getFormId ()
		{
			return formid;
		}
		#endregion
	}
}
