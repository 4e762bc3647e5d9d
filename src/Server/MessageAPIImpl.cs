/*
 * Sends chat messages through the gateway: each method builds a two-field form and posts it with
 * the sender's credentials, returning the raw response text.
 */
using System;
using System.Net.Http;

using QuaneLin.Server.Interfaces;
using Newtonsoft.Json.Linq;
using System.Collections.Generic;

namespace QuaneLin.Server
{
	public class MessageAPIImpl : GatewayAPI, MessageAPI
	{
		public MessageAPIImpl (Constants c, HttpClientFactory factory) : base(c, factory)
		{
		}

		public String sendMessage(string email, String password, string roomId, string message)
		{
			// Room messages go to the message path, with the room id under groupid.
			Dictionary<String, String> parameters = new Dictionary <String, String> ();
			parameters.Add ("groupid", roomId);
			parameters.Add ("message", message);
			
			return executePostRequest(getURI(getConfig().getGatewayMessageURL()), parameters, email, password);
		}

		public string sendP2PMessage (string email, string password, string recipientEmail, string message)
		{
			// Direct messages go to the pmessage path; here the email field names the recipient,
			// not the sender.
			Dictionary<String, String> parameters = new Dictionary <String, String> ();
			parameters.Add ("email", recipientEmail);
			parameters.Add ("message", message);
			
			return executePostRequest(getURI(getConfig().getGatewayP2PMessageURL()), parameters, email, password);
		}
	}
}
