/*
 * Base class for the gateway calls: it turns a relative path into an absolute URI from the
 * Constants and sends form-encoded POSTs with a simple auth header, returning the response body as
 * text. LoginAPIImpl, MessageAPIImpl and RoomsAPIImpl each build a parameter dictionary and pass
 * it, with a URI from getURI, to executePostRequest.
 */
using System;
using System.Net;
using System.Net.Http;
using System.Collections.Generic;
using System.Text;
using Newtonsoft.Json.Linq;

namespace QuaneLin.Server
{

	public class GatewayAPI
	{
		private Constants constants = null;
		private HttpClientFactory httpfactory;

		public GatewayAPI(Constants c, HttpClientFactory httpfactory)
		{
			this.constants = c;
			this.httpfactory = httpfactory;
		}

		public Constants getConfig(){
			return constants;
		}

		public string getGatewayAuthHeaderName(){
			return "Authorization";
		}

		/// <summary>
		/// For example, user and pw give "Simple user:pw"; the credentials are sent as plain text.
		/// </summary>
		public string createGatewayAuthHeader(string email, string password){
			return "Simple " + email + ":" + password;
		}

		/// <summary>
		/// Joins the gateway base path and endPoint under the configured host; if building the Uri
		/// throws, the message is printed and null is returned.
		/// </summary>
		public Uri getURI(string endPoint){
			UriBuilder uriBuilder = new UriBuilder ();

			uriBuilder.Scheme = getConfig().getProtocol();
			uriBuilder.Host = getConfig().getHost ();
			uriBuilder.Path = getConfig().getBasePathGateway() + endPoint;

			Uri uri = null;
			try {
				uri = uriBuilder.Uri;
			} catch(Exception e){
				Console.WriteLine (e.Message);
			}

			return uri;
		}
		
		public string executePostRequest(Uri endpoint, Dictionary<String, String> parameters, string email, string password){
			HttpClient httpClient = httpfactory.createClient();
			httpClient.DefaultRequestHeaders.ExpectContinue = false;
			
			// Adds the version parameter to the caller's own dictionary, so passing one that
			// already has that key throws.
			parameters.Add (getConfig().getVersion(), getConfig ().getCurrentVersion ());
			FormUrlEncodedContent content = new FormUrlEncodedContent(parameters);
			
			httpClient.DefaultRequestHeaders.Add (getGatewayAuthHeaderName (), createGatewayAuthHeader (email, password));
			
			
			// Blocks on .Result, so the whole call is synchronous; the body is decoded as UTF-8.
			var httpResponse = httpClient.PostAsync (endpoint,content);
			string responseAsString = System.Text.Encoding.UTF8.GetString(httpResponse.Result.Content.
			                                                              ReadAsByteArrayAsync().Result, 0, 
			                                                              httpResponse.Result.Content.ReadAsByteArrayAsync().Result.Length);
			// strip a leading byte order mark
			if (responseAsString.Length > 0 && responseAsString [0] == 65279) {
			  	responseAsString = responseAsString.Substring(1);
			}
			return responseAsString;
		}
		
		protected static JObject extractBodyAsJSON(string response) {
			return JObject.Parse (response);
		}
		
	}
}
