/*
 * Drives EvrenixRestClient against the Server and Url inherited from ContactCentre, reading back
 * the From, To, Subject, Uri and VipScore of each request the server received and how many logins
 * it counted. One Initialize followed by two mails must need only one login, a refused password
 * must queue nothing, and a token that lapses between Initialize and the next mail must cause a
 * fresh login.
 */
using System;
using System.Linq;
using System.Threading;
using Xunit;

namespace Zaldatec.Tests
{
	public class EvrenixRestClientTests : ContactCentre
	{
		[Fact]
		public void MailsAreAddedAsRequests()
		{
			EvrenixRestClient.Initialize(Url, "KEY1", "agent", "secret");
			EvrenixRestClient.EnqueueEmail("ann@example.com", "desk@example.com", "Order 1", "outlook:1");
			EvrenixRestClient.EnqueueEmail("bob@example.com", "desk@example.com", "Order 2", "outlook:2");

			// Neither call passes a VIP score, so each request is expected to carry 0.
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

			// On a machine whose local time is behind UTC.
			string zone = Environment.GetEnvironmentVariable("TZ");
			// Changing TZ alone is not enough, so ClearCachedData makes TimeZoneInfo reread the
			// local zone, and the finally block restores both for other tests.
			Environment.SetEnvironmentVariable("TZ", "America/New_York");
			TimeZoneInfo.ClearCachedData();
			try
			{
				Server.TokenLifetime = TimeSpan.FromSeconds(1);
				EvrenixRestClient.Initialize(Url, "KEY1", "agent", "secret");
				// Sleeping 1.5 seconds outlasts the 1-second token lifetime, so the next mail must
				// find the token expired.
				Thread.Sleep(1500);
				EvrenixRestClient.EnqueueEmail("ann@example.com", "desk@example.com", "Late", "outlook:4");
			}
			finally
			{
				Environment.SetEnvironmentVariable("TZ", zone);
				TimeZoneInfo.ClearCachedData();
			}
			Assert.Equal(2, Server.Logins);
			Assert.Equal("Late", Server.Requests.Single()["Subject"]);
		}
	}
}
