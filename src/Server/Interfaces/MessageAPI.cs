/*
 * Posts a message as the given user, either to a room by id or directly to one recipient by email.
 */
using System;

namespace QuaneLin.Server.Interfaces
{
	public interface MessageAPI
	{
		String sendMessage(string email, String password, string roomId, string message);
		String sendP2PMessage(string email, String password, string recipientEmail, string message);
	}
}
