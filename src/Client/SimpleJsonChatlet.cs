using System;
using System.Collections.Generic;
using Newtonsoft.Json.Linq;

namespace QuaneLin.Client
{
	using QuaneLin.Client.Interfaces;

	/// <summary>
	/// A chatlet held as its JSON, which the chatlets built from a template extend; a copy of another
	/// chatlet keeps that one's aliases and form id.
	/// </summary>
	public class SimpleJsonChatlet:Chatlet, Message
	{
		private String formid;
		protected JObject chatlet;
		private List<String> registerForReply = new List<String> ();

		public SimpleJsonChatlet (JObject chatlet)
		{
			this.chatlet = chatlet;
		}

		public SimpleJsonChatlet (Chatlet c)
		{
			chatlet = JObject.Parse (c.raw ());
			registerForReply.AddRange (c.getAlias ());
			formid = c.getFormId ();
		}

		public SimpleJsonChatlet updateKey (String key, JToken value)
		{
			chatlet [key] = value;
			return this;
		}

		public Chatlet alias (String alias)
		{
			registerForReply.Add (alias);
			return this;
		}

		public String[] getAlias ()
		{
			return registerForReply.ToArray ();
		}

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
	}
}
