/*
 * Wraps a received message string, keeping the raw text and reading formid from it when present,
 * so replies and expiry requests target that form.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Newtonsoft.Json.Linq;

namespace QuaneLin.Client
{
	using QuaneLin.Client.Interfaces;

	public class IncomingChatlet:Chatlet, Message, Expirable
	{
		private JObject obj;
		private String messageString;
		private  String formid;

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
		/// <summary>
		/// Invalid JSON is only logged: raw still returns the text, but formid stays null unless
		/// setFormId is called.
		/// </summary>
		public IncomingChatlet(String msg){
			try{
				this.messageString = msg;
				obj = JObject.Parse (msg);
				if(obj["formid"] != null){
					formid = obj.GetValue ("formid").ToString ();
				}
			}
			catch(Exception e){
				Console.WriteLine(e.Message);
			}
		}

		public Reply createReply ()
		{
			return new ReplyImpl (formid);
		}

		public String raw ()
		{
			return messageString;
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

		#region Expirable implementation

		/// <summary>
		/// Builds a reply for the same form id that carries a type field set to expiry.
		/// </summary>
		public Reply expireNow ()
		{
			return createReply().addField ("type","expiry");
		}
		#endregion

	}
}
