using System;

using QuaneLin.Client;
using QuaneLin.Client.Interfaces;
using QuaneLin.Client.Attributes;

/* A simple demo to receive a message on keyword dispatch.
 * Bot logins into torvenor with his credentials.
 * startReceivingEvents takes as argument an object
 * whose methods marked with OnKeyword serve as handlers.
 * */
namespace QuaneLin.Client.Demo
{
	public class ReceiveKeywordDemo
	{
		public static void Main(String[] args){
			// startReceivingEvents dispatches to methods of the given object that carry OnKeyword.
			TorvenorAPIImpl.fromFile("config.json")
				.setEmail (bot)
				.setPassword (password)
				.startReceivingEvents (new ReceiveKeywordDemo ());
		}

		public static readonly String bot = "client.bot@mail.example";
		public static readonly String password = "<password>";

		/// <summary>
		/// The method must accept the API object; the context then exposes the current message and
		/// its sender.
		/// </summary>
		[OnKeyword("test", true)]
		public void onTest(TorvenorAPI api){
			Console.WriteLine ("Got keyword test");
			// raw returns the message text as received, unparsed.
			Console.WriteLine ("\tFull message:" + api.context ().currentChatlet ()
				.raw());
			Console.WriteLine ("\tSent by:" + api
				.context().currentSenderId());
		}
	}
}
