/*
 * Drives one ticket through NocBot with three people, from creation to the daily report. Each room
 * is set up with its type, and the NOC creates a ticket. The team lead assigns it to the engineer,
 * who accepts, sends two locations and posts two status updates. The NOC's report must then show
 * the final status. Every step waits for the bot's form through a predicate from question,
 * location or html, then replies with field and value pairs.
 */
using System;
using Newtonsoft.Json.Linq;
using QuaneLin.Client.Interfaces;
using QuaneLin.Client.Workflow;
using Xunit;

namespace QuaneLin.Tests
{
	public class NocBotTests
	{
		private static Func<JObject, bool> question (String text)
		{
			// The null-conditional lets forms without content fail to match instead of throwing.
			return f => (String)f ["content"]? ["text"] == text;
		}

		private static Func<JObject, bool> location (String text)
		{
			return f => (String)f ["type"] == "locform" && (String)f ["queslabel"] == text;
		}

		private static Func<JObject, bool> html (String part)
		{
			// The fallback to an empty string lets forms with no html be tested with Contains.
			return f => ((String)f ["content"]? ["html"] ?? "").Contains (part);
		}

		[Fact]
		public void ticketGoesFromCreationToTheDailyReport ()
		{
			Person noc = new Person ("noc"), tl = new Person ("tl"), engineer = new Person ("engineer");
			TorvenorAPI api = Person.startBot ("noc-bot", new NocBot ());
			String bot = api.getEmail ();
			String nocRoom = noc.createRoom (bot);
			// The engineer is added to the team lead's room so that they receive the forms posted
			// there.
			String tlRoom = tl.createRoom (bot, engineer.email);

			noc.post (nocRoom, "setup");
			noc.reply (noc.waitForForm (bot, nocRoom, question ("Configure Room type")), nocRoom, "reptype", "noc", "repcode", tl.email);
			tl.post (tlRoom, "setup");
			tl.reply (tl.waitForForm (bot, tlRoom, question ("Configure Room type")), tlRoom, "reptype", "tl", "repcode", tl.email);

			noc.post (nocRoom, "create");
			noc.reply (noc.waitForForm (bot, nocRoom, question ("New call")), nocRoom,
				"issue", "Link down", "addr", "12 Main St", "lsi", "L-7", "srno", "SR-1");
			// The ticket form must appear in the team lead's room, which the NOC never posted to.
			JObject ticket = tl.waitForForm (bot, tlRoom, html ("Issue: Link down"));
			Assert.Contains ("Ticket: 1", (String)ticket ["content"] ["html"]);
			tl.reply (ticket, tlRoom, "assignee", engineer.email);
			engineer.reply (engineer.waitForForm (bot, tlRoom, html ("Assigned To: " + engineer.email)), tlRoom, "accepted", "1");

			// replyToForm passes a null room, so each of these forms is found in whichever room
			// the bot posts it.
			engineer.replyToForm (bot, location ("Submit your current location"), "locname", "Office", "lat", "1", "lng", "2");
			engineer.replyToForm (bot, location ("Submit once reach client location"), "locname", "Client site");
			engineer.replyToForm (bot, question ("Update status for Ticket:1"), "status", "Issue Pending Resolved", "remarks", "parts ordered");
			// The NOC room must see each status with its remarks appended after a space.
			noc.waitForForm (bot, nocRoom, html ("Status: Issue Pending Resolved parts ordered"));
			engineer.replyToForm (bot, question ("Update status for Ticket:1"), "status", "Issue Resolved", "remarks", "fixed");
			noc.waitForForm (bot, nocRoom, html ("Status: Issue Resolved fixed"));

			noc.post (nocRoom, "report");
			JObject report = noc.waitForForm (bot, nocRoom, html ("<table"));
			// engineer[^<]* is needed because the engineer's email carries a random suffix from
			// unique.
			Assert.Matches ("<tr><td>1</td><td>Link down</td><td>engineer[^<]*</td><td>Issue Resolved fixed</td></tr>", (String)report ["content"] ["html"]);
		}
	}
}
