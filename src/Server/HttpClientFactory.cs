/*
 * Hands out a new HttpClient on each call; GatewayAPI requests one for every post.
 */
using System.Net.Http;

namespace QuaneLin.Server
{
	public class HttpClientFactory
	{
		public HttpClient createClient(){
			return new HttpClient ();
		}
	}
}
