using System;
using System.Timers;
using QuaneLin.Client;
using QuaneLin.Client.Interfaces;

/*
 * A simple demo to create a ChatRoom.
 * Bot logins in instance of TorvenorAPI with his credentials.
 * API object is used to create instance of Room.
 * Room can be used to add messages and post to the TorveNor server.
 * */
namespace QuaneLin.Client.Demo
{
	public class CreateRoomDemo
	{
		public static readonly String bot = "client.bot@mail.example";
		public static readonly String password = "<password>";
		public static readonly String roomMember1 = "user1@chat.example";
		public static readonly String roomMember2 = "user2@chat.example";

		public static void Main (string[] args)
		{
			// The fluent setters return the API object, so the credentials set here travel with
			// the calls made below.
			TorvenorAPI api = TorvenorAPIImpl.fromFile ("config.json")
						.setEmail (bot)
						.setPassword (password);

			// A null-id room is built locally with its two members; nothing is sent until perform
			// runs the post.
			Room r = api.context ().create ()
						.add (roomMember1)
						.add (roomMember2);
			api.perform (r.post (new TextChatlet ("Hi there")));

			// Read only after the first perform, so byId can reach the same room again.
			var roomId = r.getId ();
			api.perform (api.context ().byId (roomId)
				.post (new TextChatlet ("Welcome back")));

			// Keeps the console open until a key is pressed.
			Console.ReadKey ();
		}
	}
}
