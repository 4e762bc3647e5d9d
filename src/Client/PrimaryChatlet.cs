using System;
using Newtonsoft.Json.Linq;

namespace QuaneLin.Client
{
	using QuaneLin.Client.Interfaces;

	/// <summary>
	/// A question with a reply screen. The reply screen is the one action of actions.actitem[0],
	/// whose "formjson" lists the fields that a reply's values are read back by.
	/// </summary>
	public class PrimaryChatlet:SimpleJsonChatlet
	{
		private JObject content;

		public PrimaryChatlet () : base (JObject.Parse (
				"{\"content\":{\"text\":\"\",\"html\":\"\"},\"xslt\":\"primary-2.7.2\",\"type\":\"primary\",\"actions\":{\"actitem\":[{}]}}"))
		{
			content = (JObject)chatlet ["content"];
		}

		public PrimaryChatlet setQuestion (String question)
		{
			content ["text"] = question;
			return this;
		}

		public PrimaryChatlet setQuestionHtml (String question)
		{
			content ["html"] = question;
			return this;
		}

		public PrimaryChatlet setReplyScreen (Form form)
		{
			chatlet ["detdesc"] = form.getDetailDefn ();
			JObject action = new JObject ();
			action.Add ("formjson", form.getFormDefn ());
			action.Add ("respjson", form.getRespDefn ());
			chatlet ["actions"] ["actitem"] [0] = new JObject (new JProperty ("reply", action));
			return this;
		}

		/// <summary>
		/// The label of the reply button; call after setReplyScreen.
		/// </summary>
		public PrimaryChatlet setReplyLabel (String label)
		{
			chatlet ["actions"] ["actitem"] [0] ["reply"] ["respjson"] ["action"] = label;
			return this;
		}

		/// <summary>
		/// A one-click reply: a reply screen of one hidden field holding value.
		/// </summary>
		public PrimaryChatlet setReplyAction (String label, String field, String value)
		{
			Factory f = new FactoryImpl ();
			return setReplyScreen (f.form ().addField (f.hidden ().name (field).value (value).label (label)))
				.setReplyLabel (label);
		}
	}
}
