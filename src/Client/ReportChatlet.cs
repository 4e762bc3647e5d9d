using System;
using System.Collections.Generic;
using Newtonsoft.Json.Linq;

namespace QuaneLin.Client
{
	using QuaneLin.Client.Interfaces;

	/// <summary>
	/// A table with a title, its headers, its rows and summary items keyed by id.
	/// </summary>
	public class ReportChatlet:Chatlet, Message
	{
		private String formid;
		private JObject chatlet = JObject.Parse ("{\"type\":\"report\",\"title\":\"\",\"headers\":[],\"rows\":[],\"summary\":{}}");
		private List<String> registerForReply = new List<String> ();

		public ReportChatlet setTitle (String title)
		{
			chatlet ["title"] = title;
			return this;
		}

		public ReportChatlet setHeaders (String[] headers)
		{
			chatlet ["headers"] = new JArray (headers);
			return this;
		}

		public ReportChatlet setDetails (JArray rows)
		{
			chatlet ["rows"] = rows;
			return this;
		}

		public ReportChatlet setSummary (String id, String label, String value)
		{
			chatlet ["summary"] [id] = new JObject { { "label", label }, { "value", value } };
			return this;
		}

		public Chatlet alias (String type)
		{
			registerForReply.Add (type);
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
