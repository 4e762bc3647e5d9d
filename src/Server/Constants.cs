/*
 * Holds the endpoint settings for the server calls: a fixed protocol, a host chosen per instance,
 * base paths, request parameter names, method names and relative URLs. Only the host varies
 * between instances; everything else is constant and exposed through getters, which GatewayAPI
 * combines into request URIs.
 */
using System;

namespace QuaneLin.Server
{
	public class Constants
	{
		
		/// <summary>
		/// The protocol and host become the scheme and host of every gateway URI built in
		/// GatewayAPI.getURI.
		/// </summary>
		private const String PROTOCOL = "https";
		
		/// <summary>
		/// The default host, used when getConstants gets no endpoint.
		/// </summary>
		private const String HOST_PROD = "enterprise.chat-service.example";
		
		private const String BASE_PATH_AUTH = "/EChatAPI/rest";
		private const String BASE_PATH_ECHAT = "/api";
		/// <summary>
		/// Prefix for every gateway path; the GATEWAY_* paths below are appended to it, so
		/// /GatewayAPI2/rest plus /login gives /GatewayAPI2/rest/login.
		/// </summary>
		private const String BASE_PATH_GATEWAYAPI = "/GatewayAPI2/rest";

		private const String METHOD = "method";
		/// <summary>
		/// Name of the version parameter that executePostRequest adds to every gateway post, with
		/// VERSION_1 as its value.
		/// </summary>
		private const String VERSION = "v";
		private const String VERSION_1 = "1.1";
		
		private const String GET_CHALLENGE = "echat.getChallenge";
		private static String login = "echat.login";

		private const String GATEWAY_MESSAGE_URL = "/message";
		private const String GATEWAY_PMESSAGE_URL= "/pmessage";
		private const String GATEWAY_ROOMS_URL = "/rooms/private";
		private const String GATEWAY_MEMBERS_URL = "/rooms/members";
		private const String GATEWAY_LOGIN_URL = "/login";

		/// <summary>
		/// These templates contain a %s slot that a caller must replace with a room id before use.
		/// </summary>
		private const String MESSAGES_URL = "/rooms/%s/messages";
		private const String ROOMS_URL = "/rooms";
		private const String ROOM_MEMBERS_URL = "/rooms/%s/members";

		private const String TEXT = "text";
		private const String SEQID = "seqId";
		private const String NAME = "name";
		private const String EMAILS = "emails";
		private const String MEMBERS = "members";
		
		private const String EVENTS_URL = "/events";
		
		/// <summary>
		/// The only per-instance value; every getter below returns a constant.
		/// </summary>
		private string host;

		public static Constants getConstants(string endpoint){
			// A null, empty or all-whitespace endpoint falls back to the default host; any other
			// value is used as given, without trimming.
			if(endpoint==null || endpoint.Trim()=="")
				return new Constants(HOST_PROD);
			
			return new Constants(endpoint);
		}

		public Constants (string host)
		{
			this.host = host;
		}

		public string getHost(){
			return host;
		}

		public string getBasePathAuth(){
			return BASE_PATH_AUTH;
		}

		public string getBasePathEchat(){
			return BASE_PATH_ECHAT;
		}

		public string getMethod(){
			return METHOD;
		}

		public string getVersion(){
			return VERSION;
		}

		public String getCurrentVersion(){
			return VERSION_1;
		}

		public String getGetChallengeAPI(){
			return GET_CHALLENGE;
		}

		public String getLoginAPI(){
			return login;
		}

		public String getMessagesURL(){
			return MESSAGES_URL;
		}

		public String getRoomsURL(){
			return ROOMS_URL;
		}

		public String getRoomMembersURL(){
			return ROOM_MEMBERS_URL;
		}

		public String getTextField(){
			return TEXT;
		}

		public String getSeqidField(){
			return SEQID;
		}

		public String getNameField(){
			return NAME;
		}

		public String getMembersField(){
			return MEMBERS;
		}

		public String getEmailsField(){
			return EMAILS;
		}

		public String getErrorMessageForGetNotSupported(){
			return "GET method not supported";
		}

		public String getEventsURL(){
			return EVENTS_URL;
		}

		public String getProtocol(){
			return PROTOCOL;
		}
		
		public string getBasePathGateway(){
			return BASE_PATH_GATEWAYAPI;
		}
		
		public string getGatewayMessageURL(){
			return GATEWAY_MESSAGE_URL;
		}

		public string getGatewayP2PMessageURL(){
			return GATEWAY_PMESSAGE_URL;
		}

		public string getGatewayRoomsURL(){
			return GATEWAY_ROOMS_URL;
		}

		public string getGatewayMembersURL(){
			return GATEWAY_MEMBERS_URL;
		}

		public string getGatewayLoginURL(){
			return GATEWAY_LOGIN_URL;
		}
	}
}
