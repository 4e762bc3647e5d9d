using System;
using Newtonsoft.Json.Linq;

namespace QuaneLin.Client
{
	using QuaneLin.Client.Interfaces;

	/// <summary>
	/// Wraps one server event as JSON; the type is set separately from the payload.
	/// </summary>
	public class EventImpl:ChatEvent
	{
		public ChatEventType type { get; set;}

		private JObject _data;

		public EventImpl (String data)
		{
			// Throws at construction if the text is not valid JSON.
			_data = JObject.Parse (data);
		}

		public JObject data(){
			// Returns a fresh copy, so callers cannot alter the stored payload.
			return JObject.Parse (_data.ToString ());
		}
	}
}
