/*
 * Keeps a plain text message as its string, with the aliases it was registered under and a form id
 * that stays null until setFormId; createReply starts a ReplyImpl from that form id.
 */
using System;
using System.Collections.Generic;

namespace QuaneLin.Client
{
	using QuaneLin.Client.Interfaces;

	/// <summary>
	/// A plain text message; raw() is the text itself.
	/// </summary>
	public class TextChatlet:Chatlet, Message
	{
		private String text;
		private String formid;
		private List<String> registerForReply = new List<String> ();

		public TextChatlet (String text)
		{
			this.text = text;
		}

		public Chatlet alias (String alias)
		{
			// Aliases keep their order and duplicates; getAlias returns a new array, so changing
			// that array leaves this list alone.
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
			return text;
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
