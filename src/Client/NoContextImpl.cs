/*
 * Provides a context with no current message, room, sender, event or flowlet. Those accessors, and
 * the lookups by alias, reference or relation, return null. Methods that build objects create them
 * only from the id, email or text they are given.
 */
using System;
using System.Collections.Generic;
using Newtonsoft.Json.Linq;

namespace QuaneLin.Client
{
	using QuaneLin.Client.Interfaces;

	public class NoContextImpl:Context
	{
		/// <summary>
		/// p2p and byId both pass their argument straight to RoomImpl, while create passes null.
		/// </summary>
		public Room p2p (String email)
		{
			return new RoomImpl (email);
		}

		public Room byId (String id)
		{
			return new RoomImpl (id);
		}

		public Room create ()
		{
			return new RoomImpl (null);
		}

		/// <summary>
		/// Makes a chatlet whose JSON holds only the form id, so createReply on it targets that
		/// form.
		/// </summary>
		public Chatlet chatletById (String id)
		{
			return new IncomingChatlet (
				new JObject { { "formid", id } }.ToString ());
		}

		public Chatlet raw (String message)
		{
			return new IncomingChatlet (message);
		}

		public Room currentRoom ()
		{
			return null;
		}

		public Chatlet currentChatlet ()
		{
			return null;
		}

		public Reply currentReply ()
		{
			return null;
		}

		public ChatEvent currentEvent(){
			return null;
		}

		public String[] currentKeywordParams ()
		{
			return null;
		}

		public String[] currentChatletAlias ()
		{
			return null;
		}

		public String currentRoomAlias ()
		{
			return null;
		}

		public Chatlet chatletByRef (String refr)
		{
			return null;
		}

		public Flowlet currentFlowlet ()
		{
			return null;
		}

		/// <summary>
		/// Starts at the system tick count and is incremented for each flowlet, so ids from one
		/// instance do not repeat.
		/// </summary>
		private long flowletId = System.Environment.TickCount;

		/// <summary>
		/// Gives the new flowlet empty data and chatlets objects, the layout FlowletImpl's
		/// constructor reads.
		/// </summary>
		public Flowlet createFlowlet ()
		{
			JObject data = new JObject ();
			data.Add ("data", new JObject());
			data.Add ("chatlets", new JObject());
			return new FlowletImpl ((flowletId++).ToString(), 
				data);
		}

		public Room[] relatedRooms (String relation)
		{
			return null;
		}

		public IEnumerable<TorvenorAPI> recursiveIterate (String relation)
		{
			return null;
		}

		public Chatlet[] chatletByAlias (String alias)
		{
			return null;
		}

		public String currentSenderId ()
		{
			return null;
		}

		public Sender currentSender ()
		{
			return null;
		}
	}
}
