using System;
using Newtonsoft.Json.Linq;

namespace QuaneLin.Client
{
	/// <summary>
	/// A table with a title, its headers, its rows and summary items keyed by id.
	/// </summary>
	public class ReportChatlet:SimpleJsonChatlet
	{
		public ReportChatlet () : base (JObject.Parse ("{\"type\":\"report\",\"title\":\"\",\"headers\":[],\"rows\":[],\"summary\":{}}"))
		{
		}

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
	}
}
