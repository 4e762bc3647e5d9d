/*
 * Keeps one shared factory that builds the login, message and rooms API objects, all sharing its
 * Constants and HttpClientFactory; each create call returns a new object.
 */
using QuaneLin.Server.Interfaces;

namespace QuaneLin.Server
{
	public class ServerAPIFactory
	{
		private static ServerAPIFactory manager = null;
		
		private Constants config;
		
		private HttpClientFactory httpFactory;

		public static ServerAPIFactory getFactory(string endpoint){
			
			// Only the first call builds the shared instance, and later endpoint arguments are
			// ignored.
			if(manager == null)
				manager = new ServerAPIFactory(Constants.getConstants(endpoint), new HttpClientFactory());
			
			return manager;
		}
		
		public static void setDefaultFactory(string host, HttpClientFactory factory){
			// Replaces the shared instance unconditionally, so later getFactory calls return it
			// whatever endpoint they pass.
			manager = new ServerAPIFactory(new Constants(host), factory);
		}
		
		public ServerAPIFactory(Constants config, HttpClientFactory factory){
			this.config = config;
			this.httpFactory = factory;
		}

		public LoginAPI createLoginAPI(){
			return new LoginAPIImpl (config, httpFactory);
		}
		
		public MessageAPI createMessageAPI(){
			return new MessageAPIImpl (config, httpFactory);
		}
		public RoomsAPI createRoomAPI(){
			return new RoomsAPIImpl (config, httpFactory);
		}
		
		public HttpClientFactory getHttpClientFactory(){
			return httpFactory;
		}
	}
}
