/*
 * Logs a bot in using a stored data file and endpoint, then passes an instance to
 * startReceivingEvents so its OnKeyword methods handle incoming keywords.
 */
using System;

using QuaneLin.Client;
using QuaneLin.Client.Interfaces;
using QuaneLin.Client.Attributes;

namespace QuaneLin.Client.Demo
{
	public class DemoBot
	{
		public static void Main(String[] args)
		{
			TorvenorAPI.fromFile("torvenor.data").setEndPoint("dev-enterprise.chat.example")
			.setEmail ("demo.bot@mail.example")
			.setPassword ("<password>")
			.startReceivingEvents (new DemoBot());
		}

		/// <summary>
		/// Posts a fixed text into the context's current room when the keyword arrives.
		/// </summary>
		[OnKeyword ("testkw", false)]
		public void HelloWorld (TorvenorAPI api)
		{
			api.perform (api.context ()
				.currentRoom ()
				.post(new TextChatlet ("Hi there")));
		}
	}
}
