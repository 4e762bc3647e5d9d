/*
 * Creates rooms and adds members through the gateway, posting a two-field form with the acting
 * user's credentials and returning the raw response.
 */
using System;

using System.Net.Http;

using QuaneLin.Server.Interfaces;
using Newtonsoft.Json.Linq;
using System.Collections.Generic;

namespace QuaneLin.Server
{
	public class RoomsAPIImpl : GatewayAPI, RoomsAPI
	{
		public RoomsAPIImpl (Constants c, HttpClientFactory factory) : base(c, factory)
		{
		}

		public String createRoom (string email, string password, string name, string emails)
		{
			Dictionary<String, String> parameters = new Dictionary <String, String> ();
			parameters.Add ("name", name);
			// emails is passed on as a single string value, without being split.
			parameters.Add ("emails", emails);
			
			return executePostRequest(getURI(getConfig().getGatewayRoomsURL()), parameters, email, password);
		}

		public String addMember (string email, string password, string groupid, string emails)
		{
			Dictionary<String, String> parameters = new Dictionary <String, String> ();
			// groupid names the existing room that the emails are added to.
			parameters.Add ("groupid", groupid);
			parameters.Add ("emails", emails);
			
			return executePostRequest(getURI(getConfig().getGatewayMembersURL()), parameters, email, password);
		}
	}
}
