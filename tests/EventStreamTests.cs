/*
 * Starts bots through Person.startBot and checks, from another user's side, that they answer over
 * the event stream. The cases are a stale saved token, a stop and restart on the same data file,
 * and a flowlet. FlowBot is the handler class for the flowlet test: its attributes bind one method
 * to a keyword and one to a chatlet alias, and statusSeen records what the reply handler read.
 */
using System;
using System.Threading;
using Newtonsoft.Json.Linq;
using QuaneLin.Client;
using QuaneLin.Client.Attributes;
using QuaneLin.Client.Demo;
using QuaneLin.Client.Interfaces;
using Xunit;

namespace QuaneLin.Tests
{
	/// <summary>
	/// Receiving events through the stand-in: logging in again, resuming, stopping, flowlets.
	/// </summary>
	public class EventStreamTests
	{
		/// <summary>
		/// Matches the bot's "Hi there" in that room, which is the answer DemoBot is expected to
		/// give to "testkw".
		/// </summary>
		private static Func<JObject, bool> answer (String bot, String room)
		{
			return e => Person.from (e, bot) && (String)e ["roomId"] == room && (String)e ["text"] == "Hi there";
		}

		[Fact]
		public void botWithAStaleTokenLogsInAgain ()
		{
			Person ann = new Person ("ann");
			String datafile = Person.tempFile (), bot = Person.unique ("demo.bot");
			TorvenorAPIImpl api = (TorvenorAPIImpl)TorvenorAPIImpl.fromFile (datafile);
			// The data file gets a token and user id that the running server never issued, so the
			// bot must log in again before it can receive events.
			api.userData ().updateToken ("token-of-an-earlier-server-run");
			api.userData ().updateUserId ("u0");
			Person.startBot (datafile, bot, new DemoBot ());
			// the bot starts from "now" once it has logged in again
			Thread.Sleep (2000);
			String room = ann.createRoom (bot);

			ann.post (room, "testkw");
			ann.waitFor (answer (bot, room));
		}

		[Fact]
		public void stoppedBotAnswersNothingAndRestartedResumesFromItsSavedDate ()
		{
			Person ann = new Person ("ann");
			String datafile = Person.tempFile (), bot = Person.unique ("demo.bot");
			TorvenorAPI api = Person.startBot (datafile, bot, new DemoBot ());
			String room = ann.createRoom (bot);
			ann.post (room, "testkw");
			ann.waitFor (answer (bot, room));

			// The wait is longer than the 5-second idle close of the event stream. The second
			// testkw therefore arrives while the bot is stopped, and only the first answer may
			// exist.
			api.stopReceivingEvents ();
			Thread.Sleep (6000);
			ann.post (room, "testkw");
			Thread.Sleep (2000);
			Assert.Single (ann.events (answer (bot, room)));

			// Restarting on the same data file must pick up the missed testkw from the saved date
			// and answer it, which makes two answers.
			Person.startBot (datafile, bot, new DemoBot ());
			ann.waitFor (e => ann.events (answer (bot, room)).Count == 2);
		}

		/// <summary>
		/// "flow" starts a flowlet whose chatlet uses the parameters "status" and "stage"; a reply
		/// to that chatlet notes the flowlet's status, then changes a parameter the chatlet doesn't
		/// use and two it does, "status" already set.
		/// </summary>
		public class FlowBot
		{
			public String statusSeen;

			[OnKeyword ("flow")]
			public void onFlow (TorvenorAPI api)
			{
				// Only "status" is set before the chatlet is attached. The chatlet's empty status
				// and stage keys are the parameters it uses.
				Flowlet f = api.context ().createFlowlet ().setParam ("status", "new");
				Chatlet c = new SimpleJsonChatlet (new PrimaryChatlet ().setQuestion ("Comment?")
					.setReplyScreen (api.objects ().form ().addField (api.objects ().input ().label ("Comment").name ("comment")))
					.alias ("flowreply")).updateKey ("status", "").updateKey ("stage", "");
				f.setChatlet ("ask", c, api.context ().currentRoom ());
				api.updateFlowlet (f);
				// The second update changes nothing, so it must not send the chatlet again.
				api.updateFlowlet (f);
			}

			[OnAlias ("flowreply")]
			public void onReply (TorvenorAPI api)
			{
				Flowlet f = api.context ().currentFlowlet ();
				statusSeen = f.getParam ("status");
				// "note" is not a key of the chatlet, so this update is expected to send nothing.
				api.updateFlowlet (f.setParam ("note", "unused"));
				api.updateFlowlet (f.setParam ("stage", "replied").setParam ("status", "open"));
			}
		}

		[Fact]
		public void flowletIsFoundByAReplyAndResentOnlyWhenAParameterItUsesChanges ()
		{
			Person ann = new Person ("ann");
			FlowBot flow = new FlowBot ();
			String bot = Person.startBot ("flow.bot", flow).getEmail ();
			String room = ann.createRoom (bot);
			Func<JObject, bool> botForm = e => Person.from (e, bot) && (String)e ["type"] == "smartmessage";

			ann.post (room, "flow");
			// status "new" in the form shows that the flowlet's parameter was written into the
			// chatlet's key.
			JObject form = ann.waitForForm (bot, room, f => (String)f ["status"] == "new");
			ann.reply (form, room, "comment", "looks good");
			ann.waitForForm (bot, room, f => (String)f ["stage"] == "replied" && (String)f ["status"] == "open");

			// The pause gives any extra form time to arrive before the count.
			Thread.Sleep (1000);
			Assert.Equal ("new", flow.statusSeen);
			// Two bot forms in all: one from onFlow and one after the reply changed stage and
			// status. The repeated update and the note change add none.
			Assert.Equal (2, ann.events (botForm).Count);
		}
	}
}
