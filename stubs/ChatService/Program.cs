// Stand-in for the chat service: its HTTPS gateway (/GatewayAPI2/rest/...) and its event stream
// (/api/events), on 127.0.0.1:443, everything in memory. Sign-in is not checked: any email with a
// non-empty password is a user. The certificate it makes for itself is written as PEM to the
// path in CHAT_STANDIN_CERT (default chat-standin.pem), so that a client can trust it.
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Net;
using System.Security.Cryptography;
using System.Security.Cryptography.X509Certificates;
using System.Threading.Tasks;
using Microsoft.AspNetCore.Builder;
using Microsoft.AspNetCore.Hosting;
using Microsoft.AspNetCore.Http;
using Microsoft.Extensions.Logging;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;

namespace ChatService
{
	public class Program
	{
		/// <summary>A stream that has sent nothing for this long is closed; the client fetches again.</summary>
		private static readonly TimeSpan IDLE = TimeSpan.FromSeconds (5);

		private static ChatStore store = new ChatStore ();

		public static void Main (String[] args)
		{
			X509Certificate2 cert = makeCertificate ();
			File.WriteAllText (Environment.GetEnvironmentVariable ("CHAT_STANDIN_CERT") ?? "chat-standin.pem",
				cert.ExportCertificatePem () + "\n");

			WebApplicationBuilder builder = WebApplication.CreateBuilder (args);
			builder.Logging.SetMinimumLevel (LogLevel.Warning);
			builder.WebHost.ConfigureKestrel (k => k.Listen (IPAddress.Loopback, 443, l => l.UseHttps (cert)));
			WebApplication app = builder.Build ();

			gateway (app, "/login", (email, form) => store.login (email));
			gateway (app, "/rooms/private", (email, form) =>
				store.createRoom (email, form ["name"], ((String)form ["emails"] ?? "").Split (',')));
			gateway (app, "/rooms/members", (email, form) =>
				store.addMembers (email, form ["groupid"], ((String)form ["emails"] ?? "").Split (',')));
			gateway (app, "/message", (email, form) => store.postMessage (email, form ["groupid"], form ["message"]));
			gateway (app, "/pmessage", (email, form) => store.postP2P (email, form ["email"], form ["message"]));
			app.MapGet ("/api/events", events);
			app.Run ();
		}

		private static X509Certificate2 makeCertificate ()
		{
			RSA key = RSA.Create (2048);
			CertificateRequest req = new CertificateRequest ("CN=chat service stand-in", key,
				HashAlgorithmName.SHA256, RSASignaturePadding.Pkcs1);
			SubjectAlternativeNameBuilder names = new SubjectAlternativeNameBuilder ();
			names.AddDnsName ("localhost");
			names.AddDnsName ("enterprise.chat-service.example");
			names.AddDnsName ("dev-enterprise.chat.example");
			names.AddIpAddress (IPAddress.Loopback);
			req.CertificateExtensions.Add (names.Build ());
			req.CertificateExtensions.Add (new X509BasicConstraintsExtension (false, false, 0, false));
			req.CertificateExtensions.Add (new X509EnhancedKeyUsageExtension (
				new OidCollection { new Oid ("1.3.6.1.5.5.7.3.1") }, false));
			return req.CreateSelfSigned (DateTimeOffset.UtcNow.AddDays (-1), DateTimeOffset.UtcNow.AddYears (1));
		}

		private static Task json (HttpContext ctx, int status, JObject body)
		{
			ctx.Response.StatusCode = status;
			ctx.Response.ContentType = "application/json";
			return ctx.Response.WriteAsync (body.ToString (Formatting.None));
		}

		/// <summary>
		/// A gateway call: a POST of form fields from the user named by "Authorization: Simple EMAIL:PASSWORD".
		/// </summary>
		private static void gateway (WebApplication app, String path, Func<String, IFormCollection, JObject> call)
		{
			app.MapPost ("/GatewayAPI2/rest" + path, async ctx => {
				String auth = ctx.Request.Headers.Authorization.ToString ();
				int colon = auth.IndexOf (':');
				if (!auth.StartsWith ("Simple ") || colon < 0 || colon == auth.Length - 1) {
					await json (ctx, 401, new JObject { { "error", "Authorization: Simple EMAIL:PASSWORD is needed" } });
					return;
				}
				String email = auth.Substring (7, colon - 7).Trim ();
				try {
					await json (ctx, 200, call (email, await ctx.Request.ReadFormAsync ()));
				} catch (ChatError e) {
					await json (ctx, e.status, new JObject { { "error", e.Message } });
				}
			});
		}

		/// <summary>
		/// The user's events after the given date, then each new one, as "data:JSON" lines.
		/// </summary>
		private static async Task events (HttpContext ctx)
		{
			String[] auth = ctx.Request.Headers.Authorization.ToString ().Replace ("Alvorio ", "").Split (':');
			if (auth.Length != 3 || !store.validToken (auth [0], auth [1])) {
				await json (ctx, 401, new JObject { { "error", "Unknown token" } });
				return;
			}
			long after = 0;
			long.TryParse (ctx.Request.Query ["after"], out after);
			ctx.Response.ContentType = "text/event-stream";
			await send (ctx, new JObject { { "type", "welcome" } });
			int index = 0;
			while (!ctx.RequestAborted.IsCancellationRequested) {
				Task next;
				List<JObject> found = store.eventsFor (auth [0], ref index, after, out next);
				foreach (JObject e in found) {
					await send (ctx, e);
				}
				if (found.Count == 0 && await Task.WhenAny (next, Task.Delay (IDLE, ctx.RequestAborted)) != next) {
					return;
				}
			}
		}

		private static async Task send (HttpContext ctx, JObject e)
		{
			await ctx.Response.WriteAsync ("data:" + e.ToString (Formatting.None) + "\n\n");
			await ctx.Response.Body.FlushAsync ();
		}
	}
}
