// Stand-in for the contact-centre REST API (its request queue), which cannot be had here. It answers
// the three calls EvrenixRestClient makes: log-in, access-token information and add request.
// Usage: Evrenix.exe <url prefix, e.g. http://127.0.0.1:8089/ContactCentre5/> <customer key> <user name> <password>
using System;
using System.Collections.Generic;
using System.IO;
using System.Net;
using System.Text;
using System.Threading;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;

namespace Evrenix
{
	public class RequestQueueServer
	{
		public readonly List<JObject> Requests = new List<JObject>();
		public TimeSpan TokenLifetime = TimeSpan.FromHours(1);
		public int Logins;

		private readonly HttpListener listener = new HttpListener();
		private readonly Dictionary<string, DateTime> tokenExpiries = new Dictionary<string, DateTime>();
		private readonly string root, customerKey, userName, password;

		public static void Main(string[] args)
		{
			new RequestQueueServer(args[0], args[1], args[2], args[3]).Start();
			Console.WriteLine("Listening on " + args[0]);
			Thread.Sleep(Timeout.Infinite);
		}

		public RequestQueueServer(string prefix, string customerKey, string userName, string password)
		{
			listener.Prefixes.Add(prefix);
			root = new Uri(prefix).AbsolutePath.TrimEnd('/');
			this.customerKey = customerKey;
			this.userName = userName;
			this.password = password;
		}

		public void Start()
		{
			listener.Start();
			new Thread(Serve) { IsBackground = true }.Start();
		}

		public void Stop()
		{
			listener.Close();
		}

		private void Serve()
		{
			while (true)
			{
				HttpListenerContext context;
				try { context = listener.GetContext(); }
				catch (Exception) { return; }   // stopped

				object answer;
				lock (this) answer = Answer(context.Request, new StreamReader(context.Request.InputStream).ReadToEnd());
				byte[] json = Encoding.UTF8.GetBytes(JsonConvert.SerializeObject(answer));
				context.Response.ContentType = "application/json";
				context.Response.OutputStream.Write(json, 0, json.Length);
				context.Response.Close();
			}
		}

		private object Answer(HttpListenerRequest request, string body)
		{
			string call = request.HttpMethod + " " + request.Url.AbsolutePath.Substring(root.Length);
			if (call == "POST /auth/credentials")
			{
				JObject credentials = JObject.Parse(body);
				if ((string)credentials["UserName"] != customerKey + "\\" + userName || (string)credentials["Password"] != password)
					return Reply(1, "Invalid user name or password", null);
				string newToken = Guid.NewGuid().ToString("N");
				tokenExpiries[newToken] = DateTime.UtcNow + TokenLifetime;
				Logins++;
				return Reply(0, "", newToken);
			}

			DateTime expiry;
			string token = request.Headers["X-AccessToken"] ?? request.QueryString["accessToken"];
			if (token == null || !tokenExpiries.TryGetValue(token, out expiry) || expiry <= DateTime.UtcNow)
				return Reply(2, "Invalid or expired access token", null);
			if (call == "GET /accesstokeninformation")
				return Reply(0, "", new { userId = "1", accessTokenExpiry = "/Date(" + (long)(expiry - new DateTime(1970, 1, 1)).TotalMilliseconds + ")/" });
			if (call != "POST /" + customerKey + "/requests")
				return Reply(3, "Unknown customer key or call: " + call, null);

			JObject mail = JObject.Parse((string)JObject.Parse(body)["data"]);
			Requests.Add(mail);
			Console.WriteLine("Request {0}: From {1}, To {2}, Subject {3}, Uri {4}", Requests.Count, mail["From"], mail["To"], mail["Subject"], mail["Uri"]);
			return Reply(0, "", Requests.Count.ToString());
		}

		private static object Reply(int code, string message, object result)
		{
			return new { code, message, result };
		}
	}
}
