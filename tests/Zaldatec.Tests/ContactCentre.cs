using System;
using System.Net;
using System.Net.Sockets;
using Evrenix;

namespace Zaldatec.Tests
{
	/// <summary>
	/// The contact-centre stand-in on a free loopback port, customer key KEY1, user agent, password secret.
	/// </summary>
	public class ContactCentre : IDisposable
	{
		public readonly string Url;
		public readonly RequestQueueServer Server;

		public ContactCentre()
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
	}
}
