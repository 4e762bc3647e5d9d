/*
 * Holds an event's type and payload; data() reparses the payload, so callers get a separate copy.
 */
using System;
using Newtonsoft.Json.Linq;

namespace QuaneLin.Client
{
	using QuaneLin.Client.Interfaces;

	public partial class EventImpl:ChatEvent
	{
		public ChatEventType type { get; set;}

		private JObject _data;

		public JObject data(){
			return JObject.Parse (_data.ToString ());
		}
	}
}
