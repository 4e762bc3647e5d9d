// Stand-in for the chat service: users, rooms, forms and events, all kept in memory.
using System;
using System.Collections.Generic;
using System.Linq;
using System.Security.Cryptography;
using System.Text;
using System.Threading.Tasks;
using Newtonsoft.Json.Linq;

namespace ChatService
{
	public class ChatRoom
	{
		public String id;
		public String name;
		public List<String> members = new List<String> ();
		public Dictionary<String, JObject> forms = new Dictionary<String, JObject> ();

		public JObject toJson ()
		{
			return new JObject { { "_id", id }, { "name", name }, { "members", new JArray (members) } };
		}
	}

	/// <summary>
	/// Thrown for a call that the service refuses; the status and message go back as a JSON error.
	/// </summary>
	public class ChatError : Exception
	{
		public int status;

		public ChatError (int status, String msg) : base (msg)
		{
			this.status = status;
		}
	}

	public class ChatStore
	{
		private readonly object sync = new object ();
		private Dictionary<String, String> tokens = new Dictionary<String, String> ();
		private Dictionary<String, ChatRoom> rooms = new Dictionary<String, ChatRoom> ();
		private List<JObject> events = new List<JObject> ();
		private TaskCompletionSource<bool> newEvent = new TaskCompletionSource<bool> (TaskCreationOptions.RunContinuationsAsynchronously);
		private long lastTimestamp;

		/// <summary>
		/// The same email always gives the same user id, across runs too.
		/// </summary>
		public static String userId (String email)
		{
			byte[] hash = SHA256.HashData (Encoding.UTF8.GetBytes (email.Trim ().ToLowerInvariant ()));
			return "u" + Convert.ToHexString (hash, 0, 8).ToLowerInvariant ();
		}

		public static JObject profile (String email)
		{
			return new JObject { { "userId", userId (email) }, { "email", email }, { "name", email.Split ('@') [0] } };
		}

		private static String newId ()
		{
			return Guid.NewGuid ().ToString ("N");
		}

		public JObject login (String email)
		{
			String token = newId ();
			lock (sync) {
				tokens [token] = userId (email);
			}
			return new JObject { { "token", new JObject { { "token", token } } }, { "profile", profile (email) } };
		}

		public bool validToken (String user, String token)
		{
			lock (sync) {
				return tokens.ContainsKey (token) && tokens [token] == user;
			}
		}

		public JObject createRoom (String caller, String name, IEnumerable<String> emails)
		{
			lock (sync) {
				ChatRoom room = new ChatRoom { id = newId (), name = name };
				rooms [room.id] = room;
				addMembers (caller, room, new[] { caller }.Concat (emails));
				return room.toJson ();
			}
		}

		public JObject addMembers (String caller, String roomId, IEnumerable<String> emails)
		{
			lock (sync) {
				ChatRoom room = findRoom (roomId);
				addMembers (caller, room, emails);
				return room.toJson ();
			}
		}

		private void addMembers (String caller, ChatRoom room, IEnumerable<String> emails)
		{
			foreach (String email in emails.Select (e => e.Trim ()).Where (e => e != "")) {
				if (!room.members.Contains (email)) {
					room.members.Add (email);
					addEvent (caller, room, "joined", email);
				}
			}
		}

		private ChatRoom findRoom (String roomId)
		{
			if (roomId == null || !rooms.ContainsKey (roomId)) {
				throw new ChatError (404, "No such room: " + roomId);
			}
			return rooms [roomId];
		}

		public JObject postMessage (String caller, String roomId, String message)
		{
			lock (sync) {
				ChatRoom room = findRoom (roomId);
				if (!room.members.Contains (caller)) {
					throw new ChatError (403, caller + " is not a member of room " + roomId);
				}
				return post (caller, room, message);
			}
		}

		/// <summary>
		/// Posts into the room of exactly the caller and that email, made when there is none.
		/// </summary>
		public JObject postP2P (String caller, String email, String message)
		{
			lock (sync) {
				ChatRoom room = rooms.Values.FirstOrDefault (r => r.members.Count == 2
				                && r.members.Contains (caller) && r.members.Contains (email));
				if (room == null) {
					room = findRoom ((String)createRoom (caller, "p2p", new[] { email }) ["_id"]);
				}
				return post (caller, room, message);
			}
		}

		/// <summary>
		/// Plain text is a message; a JSON object is a new form, a form posted again (it has a
		/// "content" object), or a reply to a form that the room knows by its formid.
		/// </summary>
		private JObject post (String caller, ChatRoom room, String message)
		{
			JObject json = null;
			try {
				json = JToken.Parse (message) as JObject;
			} catch (Exception) {
			}
			if (json == null) {
				return addEvent (caller, room, "message", message);
			}
			String formid = (String)json ["formid"];
			if (String.IsNullOrEmpty (formid) || !room.forms.ContainsKey (formid) || json ["content"] is JObject) {
				if (String.IsNullOrEmpty (formid)) {
					formid = newId ();
					json ["formid"] = formid;
				}
				room.forms [formid] = json;
				return addEvent (caller, room, "smartmessage", json.ToString ());
			}
			JObject form = room.forms [formid];
			long tick = nextTimestamp ();
			JObject user = new JObject { { "userid", userId (caller) }, { "useremail", caller }, { "username", profile (caller) ["name"] } };
			if ((String)form ["type"] == "primary") {
				form ["latestAction"] = json ["type"] ?? "reply";
				JArray values = new JArray (replyFieldNames (form).Select (n => json [n] ?? ""));
				if (form ["details"] == null) {
					form ["details"] = new JObject { { "detitem", new JObject { { "resps", new JArray () } } } };
				}
				((JArray)form ["details"] ["detitem"] ["resps"]).Insert (0, new JObject { { "user", user }, { "values", values }, { "timestamp", tick } });
			} else if ((String)form ["type"] == "locform") {
				int numresp = Convert.ToInt32 ((String)form ["numresp"] ?? "0") + 1;
				form ["numresp"] = numresp.ToString ();
				JObject resp = new JObject { { "userid", user ["userid"] }, { "useremail", caller }, { "username", user ["username"] }, { "tick", tick } };
				foreach (String key in new[] { "location", "locname", "lat", "lng", "provider", "accuracy" }) {
					resp [key] = json [key];
				}
				if (form ["mresps"] == null) {
					form ["mresps"] = new JObject ();
				}
				form ["mresps"] ["resp" + numresp] = resp;
			}
			return addEvent (caller, room, "smartmessage", form.ToString ());
		}

		/// <summary>
		/// The names of the non-label fields of every action's form, in form order.
		/// </summary>
		private static IEnumerable<String> replyFieldNames (JObject form)
		{
			JObject action = form.SelectToken ("actions.actitem[0]") as JObject;
			if (action == null) {
				return new String[0];
			}
			return action.Properties ()
				.Select (p => p.Value ["formjson"])
				.Where (f => f != null)
				.Select (f => f.Type == JTokenType.String ? JObject.Parse ((String)f) : (JObject)f)
				.SelectMany (f => f ["fields"])
				.Where (f => (String)f ["type"] != "label")
				.Select (f => (String)f ["name"]);
		}

		private long nextTimestamp ()
		{
			lastTimestamp = Math.Max (DateTimeOffset.UtcNow.ToUnixTimeMilliseconds (), lastTimestamp + 1);
			return lastTimestamp;
		}

		private JObject addEvent (String caller, ChatRoom room, String type, String text)
		{
			long ts = nextTimestamp ();
			JObject evt = new JObject {
				{ "_id", newId () }, { "type", type }, { "roomId", room.id }, { "text", text },
				{ "sender", userId (caller) }, { "senderObj", profile (caller) }, { "date", ts }, { "timestamp", ts }
			};
			events.Add (evt);
			newEvent.TrySetResult (true);
			newEvent = new TaskCompletionSource<bool> (TaskCreationOptions.RunContinuationsAsynchronously);
			return evt;
		}

		/// <summary>
		/// The events from index on that reach the user, the index to go on from, and a task that
		/// ends when another event comes.
		/// </summary>
		public List<JObject> eventsFor (String user, ref int index, long after, out Task next)
		{
			lock (sync) {
				List<JObject> found = events.Skip (index)
					.Where (e => (long)e ["date"] > after && rooms [(String)e ["roomId"]].members.Any (m => userId (m) == user))
					.ToList ();
				index = events.Count;
				next = newEvent.Task;
				return found;
			}
		}
	}
}
