using System;
using System.Collections;
using System.Collections.Generic;

namespace QuaneLin.Client
{
	using QuaneLin.Client.Interfaces;

	/// <summary>
	/// A room and the messages queued for it; nothing is sent until the API performs the room.
	/// </summary>
	public class RoomImpl:Room
	{
		private String id;
		private String name;
		private bool registeredForEvents;
		private List<String> emailsToAdd = new List<String> ();
		private List<Message> msgs = new List<Message> ();
		private Dictionary<String, RoomParam> parameters = new Dictionary<String, RoomParam> ();
		private Dictionary<String, Room> relations = new Dictionary<String, Room> ();

		/// <summary>
		/// A parameter's value with the way a room that inherits it takes it.
		/// </summary>
		private class RoomParam
		{
			public String value;
			public InheritanceType type;
			public object extra;
		}

		public RoomImpl (String id)
		{
			this.id = id;
		}

		public Room setId (String id)
		{
			this.id = id;
			return this;
		}

		public String getId ()
		{
			return id;
		}

		public Room setName (String name)
		{
			this.name = name;
			return this;
		}

		public String getName ()
		{
			return name;
		}

		public Room add (String email)
		{
			emailsToAdd.Add (email);
			return this;
		}

		public Room remove (String email)
		{
			emailsToAdd.Remove (email);
			return this;
		}

		public List<String> getEmailsToAdd ()
		{
			return emailsToAdd;
		}

		public Room post (Chatlet chatlet)
		{
			msgs.Add (chatlet);
			return this;
		}

		public Room reply (Reply reply)
		{
			msgs.Add (reply);
			return this;
		}

		public List<Message> getMsgs ()
		{
			return msgs;
		}

		public Room welcome (String msg)
		{
			return post (new TextChatlet (msg));
		}

		public Room registerForEvents ()
		{
			registeredForEvents = true;
			return this;
		}

		/// <summary>
		/// COPY takes the value as it is, IGNORE leaves it out, INCREMENT_BY adds extra to the
		/// number, NEXT_IN_LIST takes the item after the value in the list given as extra.
		/// </summary>
		public Room inheritParams (Room fromRoom)
		{
			foreach (KeyValuePair<String, RoomParam> kp in ((RoomImpl)fromRoom).parameters) {
				RoomParam p = kp.Value;
				String value = p.value;
				if (p.type == InheritanceType.IGNORE) {
					continue;
				} else if (p.type == InheritanceType.INCREMENT_BY) {
					value = (Convert.ToInt64 (value) + Convert.ToInt64 (p.extra)).ToString ();
				} else if (p.type == InheritanceType.NEXT_IN_LIST) {
					IList list = (IList)p.extra;
					value = list [(list.IndexOf (value) + 1) % list.Count].ToString ();
				}
				addParam (kp.Key, value, p.type, p.extra);
			}
			return this;
		}

		public Room addParam (String param, String value)
		{
			return addParam (param, value, InheritanceType.COPY, null);
		}

		public Room addParam (String param, String value, InheritanceType type, object extra)
		{
			parameters [param] = new RoomParam { value = value, type = type, extra = extra };
			return this;
		}

		public String param (String param)
		{
			return parameters.ContainsKey (param) ? parameters [param].value : null;
		}

		public Room addRelation (String relation, Room roomwith)
		{
			relations [relation] = roomwith;
			return this;
		}
	}
}
