using System;
using System.Linq;
using System.Net;
using System.Net.Sockets;
using System.Threading;
using Evrenix;
using Xunit;

namespace Zaldatec.Tests
{
	public class EvrenixRestClientTests : IDisposable
	{
		public readonly string Url;
		public readonly RequestQueueServer Server;

		public EvrenixRestClientTests()
		{
			TcpListener probe = new TcpListener(IPAddress.Loopback, 0);
			probe.Start();
			Url = "http://127.0.0.1:" + ((IPEndPoint)probe.LocalEndpoint).Port + "/ContactCentre5";
			probe.Stop();
			Server = new RequestQueueServer(Url + "/", "KEY1", "agent", "secret");
			Server.Start();
		}

		public void Dispose()
		{
			Server.Stop();
		}

		[Fact]
		public void MailsAreAddedAsRequests()
		{
			EvrenixRestClient.Initialize(Url, "KEY1", "agent", "secret");
			EvrenixRestClient.EnqueueEmail("ann@example.com", "desk@example.com", "Order 1", "outlook:1");
			EvrenixRestClient.EnqueueEmail("bob@example.com", "desk@example.com", "Order 2", "outlook:2");

			Assert.Equal(new[] { "ann@example.com desk@example.com Order 1 outlook:1 0", "bob@example.com desk@example.com Order 2 outlook:2 0" },
				Server.Requests.Select(r => string.Join(" ", r["From"], r["To"], r["Subject"], r["Uri"], r["VipScore"])));
			Assert.Equal(1, Server.Logins);
		}

		[Fact]
		public void WrongPasswordAddsNothingAndExpiredTokenLogsInAgain()
		{
			EvrenixRestClient.Initialize(Url, "KEY1", "agent", "wrong");
			EvrenixRestClient.EnqueueEmail("ann@example.com", "desk@example.com", "Refused", "outlook:3");
			Assert.Empty(Server.Requests);

			Server.TokenLifetime = TimeSpan.FromSeconds(1);
			EvrenixRestClient.Initialize(Url, "KEY1", "agent", "secret");
			Thread.Sleep(1500);
			EvrenixRestClient.EnqueueEmail("ann@example.com", "desk@example.com", "Late", "outlook:4");
			Assert.Equal(2, Server.Logins);
			Assert.Equal("Late", Server.Requests.Single()["Subject"]);
		}
	}
}
