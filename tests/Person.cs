using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Threading;
using Newtonsoft.Json.Linq;
using QuaneLin.Client;
using QuaneLin.Client.Interfaces;
using QuaneLin.Client.Persistence;
using QuaneLin.Server;
using Xunit;

[assembly: CollectionBehavior(DisableTestParallelization = true)]

namespace QuaneLin.Tests
{
	/// <summary>
	/// A person talking to the bots through the stand-in chat service, as a chat client would: the
	/// project's own gateway API to post, its own EventStreamImpl to read.
	/// </summary>
	public class Person : EventsCallback
	{
		public const String ENDPOINT = "localhost";
		public const String PASSWORD = "secret";
		public String email;
		private List<JObject> received = new List<JObject> ();
		private EventStream stream;

		static Person ()
		{
			// Every person and bot of the tests streams events in this one process.
			System.Net.ServicePointManager.DefaultConnectionLimit = 100;
		}

		public Person (String name)
		{
			email = unique (name);
			stream = new EventStreamImpl ().setCallback (this).run (record (email), ENDPOINT);
		}

		public static String unique (String name)
		{
			return name + "." + Guid.NewGuid ().ToString ("N").Substring (0, 8) + "@test.example";
		}

		public static String tempFile ()
		{
			return Path.Combine (Path.GetTempPath (), Guid.NewGuid ().ToString ("N") + ".data");
		}

		public static TorvenorRecord record (String email)
		{
			TorvenorRecord r = new TorvenorRecord (new FileLayer (tempFile ()));
			r.updateEmail (email);
			r.updatePassword (PASSWORD);
			return r;
		}

		/// <summary>
		/// A bot of the given program class, on its own data file, receiving events.
		/// </summary>
		public static TorvenorAPI startBot (String datafile, String email, Object bot)
		{
			return TorvenorAPIImpl.fromFile (datafile).setEndPoint (ENDPOINT).setEmail (email)
				.setPassword (PASSWORD).startReceivingEvents (bot);
		}

		public static TorvenorAPI startBot (String name, Object bot)
		{
			return startBot (tempFile (), unique (name), bot);
		}

		public String createRoom (params String[] emails)
		{
			String resp = ServerAPIFactory.getFactory (ENDPOINT).createRoomAPI ()
				.createRoom (email, PASSWORD, "test room", String.Join (",", emails));
			return JObject.Parse (resp) ["_id"].ToString ();
		}

		public JObject post (String roomId, String message)
		{
			return JObject.Parse (ServerAPIFactory.getFactory (ENDPOINT).createMessageAPI ()
				.sendMessage (email, PASSWORD, roomId, message));
		}

		/// <summary>
		/// Replies to a form with the given field values.
		/// </summary>
		public void reply (JObject form, String roomId, params String[] fieldsAndValues)
		{
			JObject r = new JObject { { "formid", form ["formid"] } };
			for (int i = 0; i < fieldsAndValues.Length; i += 2) {
				r [fieldsAndValues [i]] = fieldsAndValues [i + 1];
			}
			post (roomId, r.ToString ());
		}

		public void onMsg (JObject msg)
		{
			lock (received) {
				received.Add (msg);
			}
		}

		public void onEvent (JObject evt)
		{
			onMsg (evt);
		}

		public List<JObject> events (Func<JObject, bool> match)
		{
			lock (received) {
				return received.Where (match).ToList ();
			}
		}

		/// <summary>
		/// Waits for an event that matches, and returns it; fails after some seconds.
		/// </summary>
		public JObject waitFor (Func<JObject, bool> match, int seconds = 20)
		{
			for (int i = 0; i < seconds * 10; i++) {
				JObject found = events (match).FirstOrDefault ();
				if (found != null) {
					return found;
				}
				Thread.Sleep (100);
			}
			throw new Exception (email + " received no matching event");
		}

		/// <summary>
		/// Waits for the event of a form that the bot posted in the room (in any room when roomId
		/// is null).
		/// </summary>
		private JObject waitForFormEvent (String bot, String roomId, Func<JObject, bool> match)
		{
			return waitFor (e => from (e, bot) && (roomId == null || (String)e ["roomId"] == roomId)
			                && (String)e ["type"] == "smartmessage" && match (JObject.Parse ((String)e ["text"])));
		}

		/// <summary>
		/// Waits for a form that the bot posted in the room, and returns its JSON.
		/// </summary>
		public JObject waitForForm (String bot, String roomId, Func<JObject, bool> match)
		{
			return JObject.Parse ((String)waitForFormEvent (bot, roomId, match) ["text"]);
		}

		/// <summary>
		/// Waits for a form that the bot posted in any room, and replies to it in that room.
		/// </summary>
		public void replyToForm (String bot, Func<JObject, bool> match, params String[] fieldsAndValues)
		{
			JObject evt = waitForFormEvent (bot, null, match);
			reply (JObject.Parse ((String)evt ["text"]), (String)evt ["roomId"], fieldsAndValues);
		}

		public static bool from (JObject evt, String email)
		{
			return (String)evt ["senderObj"] ["email"] == email;
		}

		public void stop ()
		{
			stream.stop ();
		}
	}
}
