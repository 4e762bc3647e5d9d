/*
 * Exposes a chat event's raw JSON and lists the kinds of chat event.
 */
using Newtonsoft.Json.Linq;

namespace QuaneLin.Client.Interfaces
{
	public partial interface ChatEvent
	{
		JObject data();
	}
	
	public enum ChatEventType { BOT_ADDED, MEMBER_ADDED, MEMBER_REMOVED, OTHER};
	
}
