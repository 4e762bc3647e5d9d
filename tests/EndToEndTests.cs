/*
 * Runs the client end to end against the chat service at Person.ENDPOINT. The tests use a bot API
 * built from a data file, demo bots started through Person.startBot, and the server-side room and
 * message APIs. Each test acts through Person helpers, which create rooms, post and reply. It then
 * checks which events reach which person, and which events do not.
 */
using System;
using System.IO;
using System.Threading;
using Newtonsoft.Json.Linq;
using QuaneLin.Client;
using QuaneLin.Client.Demo;
using QuaneLin.Client.Interfaces;
using QuaneLin.Server;
using Xunit;

namespace QuaneLin.Tests
{
	/// <summary>
	/// The demo bots and the gateway calls, end to end through the stand-in chat service.
	/// </summary>
	public class EndToEndTests
	{
		/// <summary>
		/// An event matches only when it is a plain message with exactly that text in that room, so
		/// form events of type smartmessage never match.
		/// </summary>
		private static bool isMessage (JObject e, String roomId, String text)
		{
			return (String)e ["roomId"] == roomId && (String)e ["type"] == "message" && (String)e ["text"] == text;
		}

		[Fact]
		public void performPostsToNewP2PAndKnownRooms ()
		{
			Person ann = new Person ("ann"), bob = new Person ("bob");
			String bot = Person.unique ("client.bot");
			TorvenorAPI api = TorvenorAPIImpl.fromFile (Person.tempFile ()).setEndPoint (Person.ENDPOINT)
				.setEmail (bot).setPassword (Person.PASSWORD);

			// Building the room only queues its members and messages; perform is what sends them.
			Room r = api.context ().create ().add (ann.email).add (bob.email);
			api.perform (r.post (new TextChatlet ("Hi there")));
			// byId reuses the id of the room just created, so both people must see the second
			// message in that same room.
			api.perform (api.context ().byId (r.getId ()).post (new TextChatlet ("Welcome back")));
			// A p2p room to ann alone must differ from r, and bob must not see its message.
			api.perform (api.context ().p2p (ann.email).post (new TextChatlet ("Just you")));

			foreach (Person p in new[] { ann, bob }) {
				p.waitFor (e => isMessage (e, r.getId (), "Hi there"));
				p.waitFor (e => isMessage (e, r.getId (), "Welcome back"));
			}
			JObject p2p = ann.waitFor (e => (String)e ["text"] == "Just you");
			Assert.NotEqual (r.getId (), (String)p2p ["roomId"]);
			Assert.Empty (bob.events (e => (String)e ["text"] == "Just you"));
		}

		[Fact]
		public void keywordBringsTheBotsAnswer ()
		{
			Person ann = new Person ("ann");
			TorvenorAPI bot = Person.startBot ("demo.bot", new DemoBot ());
			String room = ann.createRoom (bot.getEmail ());

			ann.post (room, "testkw");
			JObject answer = ann.waitFor (e => isMessage (e, room, "Hi there"));
			Assert.True (Person.from (answer, bot.getEmail ()));
		}

		[Fact]
		public void formReplyReachesTheAliasHandler ()
		{
			// CollectingDataDemo writes what it receives to Console. The test therefore captures
			// Console.Out in a synchronized writer, since the bot may write while the test polls,
			// and restores the writer in finally.
			TextWriter console = Console.Out;
			StringWriter output = new StringWriter ();
			Console.SetOut (TextWriter.Synchronized (output));
			try {
				Person ann = new Person ("ann");
				TorvenorAPI bot = Person.startBot ("demobot", new CollectingDataDemo ());
				String room = ann.createRoom (bot.getEmail ());

				ann.post (room, "create");
				JObject form = ann.waitForForm (bot.getEmail (), room, f => (String)f ["content"] ["text"] == "Please enter your details");
				ann.reply (form, room, "name", "Ann", "age", "30", "gender", "Female");

				// Polls up to 200 times at 100 ms, about 20 seconds, until the last line appears.
				// The assertion then checks all the lines and their order.
				for (int i = 0; i < 200 && !output.ToString ().Contains ("\tGender:Female"); i++) {
					Thread.Sleep (100);
				}
				Assert.Contains ("Received data" + Environment.NewLine + "\tName:Ann" + Environment.NewLine + "\tAge:30"
					+ Environment.NewLine + "\tGender:Female", output.ToString ());
			} finally {
				Console.SetOut (console);
			}
		}

		[Fact]
		public void addMemberAndP2PMessageReachTheirPeople ()
		{
			Person ann = new Person ("ann"), bob = new Person ("bob"), cat = new Person ("cat");
			String room = ann.createRoom (bob.email);

			// These calls use the server-side APIs with ann's email and password directly, not a
			// bot.
			ServerAPIFactory.getFactory (Person.ENDPOINT).createRoomAPI ()
				.addMember (ann.email, Person.PASSWORD, room, cat.email);
			ann.post (room, "hello all");
			ServerAPIFactory.getFactory (Person.ENDPOINT).createMessageAPI ()
				.sendP2PMessage (ann.email, Person.PASSWORD, bob.email, "just bob");

			cat.waitFor (e => isMessage (e, room, "hello all"));
			JObject p2p = bob.waitFor (e => (String)e ["text"] == "just bob");
			Assert.True (Person.from (p2p, ann.email));
			// cat was added to the group room but is not in the p2p room of ann and bob.
			Assert.Empty (cat.events (e => (String)e ["text"] == "just bob"));
		}
	}
}
