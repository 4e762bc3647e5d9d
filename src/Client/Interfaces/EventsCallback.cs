/*
 * Receives incoming messages and events as raw JSON objects, through separate methods.
 */
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;

namespace QuaneLin.Client.Interfaces
{
	public interface EventsCallback
	{
		void onMsg(JObject msg);
		void onEvent (JObject pEvent);
	}
}
