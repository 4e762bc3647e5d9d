/*
 * Posts the credentials to the gateway login path and returns the raw response.
 */
using System;
using System.Collections.Generic;

using System.Net.Http;
using QuaneLin.Server.Interfaces;
using Newtonsoft.Json.Linq;

namespace QuaneLin.Server
{
	public class LoginAPIImpl : GatewayAPI, LoginAPI
	{
		public LoginAPIImpl (Constants c, HttpClientFactory factory) : base(c, factory)
		{
		}

		public String login(String email, String password)
		{
			// The credentials are sent twice, as form fields and in the auth header, and the
			// response is also printed to the console.
			Dictionary<String, String> parameters = new Dictionary <String, String> ();
			parameters.Add ("email", email);
			parameters.Add ("password", password);
			
			string msg = executePostRequest(getURI(getConfig().getGatewayLoginURL()), parameters, email, password);
			Console.WriteLine(msg);
			return msg;
		}
	}
}
