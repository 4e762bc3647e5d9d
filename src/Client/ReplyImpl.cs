using System;
using System.Linq;
using Newtonsoft.Json.Linq;

namespace QuaneLin.Client
{
	using QuaneLin.Client.Interfaces;

	/// <summary>
	/// A reply to a form: one JSON object holding the form id and the reply's fields.
	/// </summary>
	public class ReplyImpl:Reply
	{
		private JObject reply;

		public ReplyImpl (String formid)
		{
			reply = new JObject ();
			setFormId (formid);
		}

		public ReplyImpl (JObject reply)
		{
			this.reply = reply;
		}

		public Reply addField (String name, String value)
		{
			reply [name] = value;
			return this;
		}

		/// <summary>
		/// A missing key, or one holding JSON null, yields null.
		/// </summary>
		public String getField (String name)
		{
			JToken val = reply [name];
			if (val == null || val.Type == JTokenType.Null) {
				return null;
			}
			return val.ToString ();
		}

		public String[] extractFields (String[] fields)
		{
			return fields.Select (getField).ToArray ();
		}

		public String sender ()
		{
			return getField ("sender");
		}

		public String senderEmail ()
		{
			return getField ("senderEmail");
		}

		public String senderName ()
		{
			return getField ("senderName");
		}

		public String raw ()
		{
			return reply.ToString ();
		}

		public void setFormId (String formid)
		{
			reply ["formid"] = formid;
		}

		public String getFormId ()
		{
			return getField ("formid");
		}
	}
}
