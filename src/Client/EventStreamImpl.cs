/*
 * Keeps a server event stream open on a background thread and passes each received JSON line to a
 * callback. run logs in when the user data has no token, then starts a thread that loops in
 * runEventStream. Each attempt sleeps with quadratic backoff, opens a GET to the events URL with
 * an after timestamp and reads lines until the stream ends. Each line is parsed, advances the
 * stored last-message timestamp when newer, and is routed by type to onMsg or onEvent. A 4xx
 * answer leads to a new login, and stop only clears a flag checked between attempts.
 */
using System;
using System.Linq;
using System.Net;
using System.IO;
using Newtonsoft.Json.Linq;
using System.Net.Http;
using System.Net.Http.Headers;
using System.Threading;
using QuaneLin.Server;


namespace QuaneLin.Client
{
	using QuaneLin.Client.Interfaces;
	using QuaneLin.Server.Interfaces;

	public class EventStreamImpl:EventStream
	{
		private Thread eventStream;
		private EventsCallback callback;
		private bool eventStreamRunning = false;
		private UserData udata;


		/// <summary>
		/// lastMsgTimestamp is the newest message time seen, in milliseconds; afterTimestamp
		/// freezes it when each request URL is built, so lines read during one fetch are compared
		/// against the value sent to the server.
		/// </summary>
		private long lastMsgTimestamp, afterTimestamp;
		public const int MAX_LOGIN_RETRIES = 3;

		/// <summary>
		/// Login happens only when no token is stored; a second null check throws, because every
		/// fetch sends the token in its Authorization header. The stream then runs on its own
		/// thread, and this returns at once.
		/// </summary>
		public EventStream run(UserData udata, String endpoint){
			this.udata = udata;
			if (udata.getToken () == null) {
				loginUser (udata, endpoint);
			}
			if (udata.getToken () == null) {
				throw new Exception ("Unable to login");
			}

			buildEventStream (endpoint);

			return this;
		}

		/// <summary>
		/// Set this before run: handleLine calls it on the stream thread, and a null callback
		/// throws inside handleLine's try, so lines would only be logged.
		/// </summary>
		public EventStream setCallback(EventsCallback callback){
			this.callback = callback;
			return this;
		}

		/// <summary>
		/// Only clears the flag; the loop checks it before each attempt, so a read already in
		/// progress runs until that fetch returns.
		/// </summary>
		public EventStream stop(){
			eventStreamRunning = false;

			return this;
		}

		public Boolean isRunning(){
			return eventStreamRunning;
		}

		/// <summary>
		/// Expects the login response to hold token.token and profile.userId; a missing field
		/// throws out of here, which run lets propagate and tryRelogin catches.
		/// </summary>
		private void loginUser(UserData udata, String endpoint){
			LoginAPI api = ServerAPIFactory.getFactory (endpoint).createLoginAPI ();
			String jsonResStr = api.login (udata.getEmail (), udata.getPassword ());

			JObject resJson = JObject.Parse (jsonResStr);
			udata.updateToken (resJson ["token"] ["token"].ToString ());
			udata.updateUserId (resJson ["profile"] ["userId"].ToString ());
		}

		private HttpRequestMessage prepareHttpRequestMessage(String endpoint){
			var req = new HttpRequestMessage ();
			req.Method = HttpMethod.Get;
			req.RequestUri = new Uri (endpoint);
			req.Headers.Add ("Accept", "application/vnd.alvorio.privatechat-v1+json");
			req.Headers.Add ("Authorization",
				"Alvorio " + udata.getUserId () + ":" + udata.getToken () + ":echat");
			req.Headers.Connection.ParseAdd ("keep-alive");
			req.Headers.Pragma.ParseAdd ("no-cahce");
			req.Headers.UserAgent.ParseAdd ("Java/1.8.0_25");
			req.Headers.Host = "enterprise.chat.example";

			return req;
		}

		/// <summary>
		/// A null or zero stored value means no timestamp, so the current Unix time is used; the
		/// cast truncates to whole seconds before the multiply, so that value ends in 000. A
		/// non-numeric value is logged and leaves the previous field value.
		/// </summary>
		private void updateTimestamp(UserData udata){
			try{
				lastMsgTimestamp = Convert.ToInt64(udata.getLastMsgTimestamp());
				if(lastMsgTimestamp == 0){
					//if no timestamp found then lets start from now
					lastMsgTimestamp = (long)(DateTime.UtcNow
					                          - new DateTime(1970,1,1)).TotalSeconds*1000;
				}
			}
			catch(Exception e){
				Console.WriteLine (e.Message);
			}
		}

		/// <summary>
		/// Also copies lastMsgTimestamp into afterTimestamp, so each call fixes the threshold
		/// tryUpdateTimestamp uses for that fetch. Example: a stored time of 1500 gives a URL
		/// ending in ?after=1500.
		/// </summary>
		private String getEndpoint(String ep){
			afterTimestamp = lastMsgTimestamp;

			Constants constants = QuaneLin.Server.Constants.getConstants (ep);

			String endpoint = constants.getProtocol () + "://"
				+ constants.getHost ()
				+ constants.getBasePathEchat ()
				+ constants.getEventsURL ();

			endpoint += "?after=" + afterTimestamp;
			return endpoint;
		}

		/// <summary>
		/// Returns whether a fresh login succeeded; runEventStream does not act on the result, and
		/// its next attempt uses whatever token is then stored.
		/// </summary>
		private Boolean tryRelogin(String endpoint){
			var loginRetries = 0;
			if(loginRetries > MAX_LOGIN_RETRIES){
				Console.WriteLine ("Max login retry exceeded");
				return false;
			}

			try{
				loginUser (udata, endpoint);
			}
			catch(Exception e){
				Console.WriteLine (e.Message);
				return false;
			}
			return true;

		}

		/// <summary>
		/// Only a numeric date greater than the threshold fixed at request time advances the
		/// timestamp and persists it as a string, so the next reconnect asks only for later events.
		/// Lines with no date or an older date change nothing.
		/// </summary>
		private Boolean tryUpdateTimestamp(JObject resjson){
			if (resjson == null)
				return false;

			//read latest timestamp
			try{
				if(resjson["date"] != null){
					long msgTime = Convert.ToInt64 (resjson["date"].ToString());
					if(msgTime > afterTimestamp){
						//update
						lastMsgTimestamp = msgTime;
						udata.updateLastMsgTimestamp (lastMsgTimestamp + "");
						return true;
					}
				}
			}
			catch(Exception e){
				Console.WriteLine (e.Message);
			}
			return false;
		}

		/// <summary>
		/// Lines with a data: prefix have it cut before parsing; other lines are parsed whole.
		/// Blank and non-JSON lines yield null, which both callers skip.
		/// </summary>
		private JObject tryGetJson(String line){
			if (line == "")
				return null;

			try{
				if (line.StartsWith ("data:")) {
					return JObject.Parse (line.Substring (5));
				} else {
					return JObject.Parse (line);
				}
			}catch(Exception e){
				Console.WriteLine(e.Message);
				return null;
			}
		}

		/// <summary>
		/// welcome is ignored, message and smartmessage go to onMsg, and joined, left and kicked go
		/// to onEvent; any other type is dropped. Exceptions, including a missing type, are logged
		/// so one bad line does not end the stream.
		/// </summary>
		private void handleLine(JObject resjson){
			if (resjson == null)
				return;

			//process and dispatch
			try{
				String type = resjson["type"].ToString ();
				if(type.Equals("welcome")){
					//do nothing
					return;
				}

				if(type.Equals("message") || type.Equals("smartmessage")){
					callback.onMsg (resjson);
				}
				else if(type.Equals("joined")|| type.Equals("left")
						|| type.Equals("kicked")){
					callback.onEvent (resjson);
				}
			}catch(Exception e){
				Console.WriteLine(e.Message);
			}
		}

		/// <summary>
		/// Returns true when the stream ended or the connection dropped, which resets the caller's
		/// backoff, and false on a 5xx so the backoff grows. A 4xx throws AuthException so the loop
		/// logs in again.
		/// </summary>
		private Boolean fetchEventStream(String ep){
			updateTimestamp (udata);

			String endpoint = getEndpoint (ep);
			//tried httpclient but unable to retrieve stream
			HttpWebRequest req = (HttpWebRequest)WebRequest.Create (endpoint);
			req.Method = "GET";
			req.Accept = "application/vnd.alvorio.privatechat-v1+json";
			req.Headers [HttpRequestHeader.Authorization] = "Alvorio " +
			udata.getUserId () + ":" + udata.getToken () + ":echat";

			HttpWebResponse response;
			try {
				response = (HttpWebResponse)req.GetResponse();
			} catch (WebException e) when (e.Response != null) {
				// A 4xx or 5xx answer comes as a WebException; its response is checked below.
				response = (HttpWebResponse)e.Response;
			}
			int statusCode = (int)response.StatusCode;

			Stream resStr = response.GetResponseStream ();

			if(statusCode >= 400 && statusCode <= 499){
				throw new AuthException("/events response code:" + statusCode);
			}

			if(statusCode >= 500){
				return false;
			}

			using (var reader = new StreamReader (resStr)) {

				//The following logic is meant to fit resilliency, caching and asynchrounious ness
				while (true){
					String line;
					try {
						line = reader.ReadLine ();
						Console.WriteLine (line);
					} catch (System.IO.IOException ex) {
						Console.WriteLine (ex.Message);

						// if it got connection closed without EOF just fetch again
						return true;
					}

					// A null line is end of stream; leaving the loop returns true, so the next
					// attempt reconnects after a 1 ms sleep with the newer after value.
					if (line == null) {
						break;
					}

					//convert line into json and process
					JObject resjson = tryGetJson (line);

					//update timestamp
					tryUpdateTimestamp (resjson);

					//process and dispatch
					handleLine (resjson);
				}
			}
			return true;
		}

		private void buildEventStream(String endpoint){
			eventStream = new Thread (() => {
				runEventStream(endpoint);
			});
			eventStream.Start ();
		}

		/// <summary>
		/// The sleep is retries squared times 100 plus 1 ms: 1, 101, 401 and 901 ms after 0 to 3
		/// unsuccessful attempts in a row. retries is raised before each fetch and reset only when
		/// the fetch returns true, so 5xx answers and exceptions keep it growing. An interrupted
		/// sleep ends the loop.
		/// </summary>
		public void runEventStream(String endpoint){

			eventStreamRunning = true;

			var retries = 0;

			while(eventStreamRunning){
				Console.WriteLine("Fetching attempt " + retries);

				//quadratic backoff
				try {
					Thread.Sleep(retries * retries * 100 + 1);
				}
				catch (ThreadInterruptedException e) {
					Console.WriteLine(e.Message);
					break;
				}


				retries++;

				try {
					var keepFetching = fetchEventStream(endpoint);
					if (keepFetching) {
						retries = 0;
					}
				}
				catch(AuthException e){
					Console.WriteLine (e.Message);
					tryRelogin(endpoint);
				}
				catch (Exception e) {
					Console.WriteLine (e.Message);
					Console.WriteLine("Re-connecting..");
				}
			}
		}
	}
}
