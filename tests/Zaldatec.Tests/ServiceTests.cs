/*
 * Runs the Exchange service in process against a mail store made of folders on disk. The
 * constructor points FileConfig.xml at a fresh temporary folder and writes Config.xml and the
 * mailbox and public folder lists there. DropMail serializes MessageType mails into the store, and
 * RequestsWhenThereAre polls Server.Requests. The tests start and stop the service through
 * TestedService, then check which mails became requests across a restart, what a refused watermark
 * does, and which event log entries were written.
 */
using System;
using System.Diagnostics;
using System.IO;
using System.Linq;
using System.Threading;
using System.Xml.Serialization;
using Xunit;
using Zaldatec.ews;
using Zaldatec.SOAPService;

namespace Zaldatec.Tests
{
	public class ServiceTests : ContactCentre
	{
		/// <summary>
		/// Exposes OnStart and OnStop as public calls so a test can start and stop the service
		/// directly.
		/// </summary>
		class TestedService : ZaldatecExchangeService
		{
			public void Start() { OnStart(null); }
			public void Halt() { OnStop(); }
		}

		/// <summary>
		/// xUnit builds a new instance for each test, so every test gets its own Guid-named folder.
		/// </summary>
		readonly string folder = Directory.CreateDirectory(Path.Combine(Path.GetTempPath(), Guid.NewGuid().ToString())).FullName;
		/// <summary>
		/// Numbers the mails per test, so the third DropMail in a test writes mail3.xml, the name
		/// expected at the end of each Uri.
		/// </summary>
		int mails;

		void DropMail(string storeFolder, string to, string subject)
		{
			MessageType mail = new MessageType { Subject = subject, Sender = new SingleRecipientType { Item = new EmailAddressType { EmailAddress = "ann@example.com" } },
				ToRecipients = new[] { new EmailAddressType { EmailAddress = to } } };
			// The mail is written outside the store and moved in only once complete, so a poll
			// never reads a partly written file.
			string written = Path.Combine(folder, "mail" + ++mails + ".xml");
			using (StreamWriter writer = new StreamWriter(written)) new XmlSerializer(typeof(MessageType)).Serialize(writer, mail);
			File.Move(written, Path.Combine(folder, "store", storeFolder, Path.GetFileName(written)));
		}

		string[] RequestsWhenThereAre(int count)
		{
			// Waits at most 100 × 100 ms, about 10 seconds, and then returns whatever has arrived,
			// even if that is fewer than count.
			for (int wait = 0; wait < 100 && Server.Requests.Count < count; wait++) Thread.Sleep(100);
			return Server.Requests.Select(r => string.Join(" ", r["From"], r["To"], r["Subject"], r["Uri"])).ToArray();
		}

		// A store with the desk's Inbox and Sales\Orders, watched with Sales\Missing, polled every second.
		public ServiceTests()
		{
			Directory.CreateDirectory(Path.Combine(folder, "store", "desk@example.com", "Inbox"));
			Directory.CreateDirectory(Path.Combine(folder, "store", "Public Folders", "Sales", "Orders"));
			// Writing FileConfig.xml into the application base redirects every other file the
			// handler uses into the temporary folder.
			using (StreamWriter writer = new StreamWriter(Path.Combine(AppDomain.CurrentDomain.SetupInformation.ApplicationBase, "FileConfig.xml")))
				new XmlSerializer(typeof(FileConfig)).Serialize(writer, new FileConfig(folder + "/mailboxes.xml", folder + "/publicfolders.xml", folder + "/Subscriptions", folder + "/Config.xml"));
			EWSFileHandler.LoadFileConfig();
			Config config = EWSFileHandler.CreateConfig();
			// The store folder serves as the service URL, and a polling frequency of 1 makes the
			// service check every second.
			config.ServiceUrl = Path.Combine(folder, "store");
			config.PollingFrequency = 1;
			config.EmailServiceUrl = Url;
			config.CustomerKey = "KEY1";
			config.UserName = "agent";
			config.PassWord = "secret";
			EWSFileHandler.WriteConfig(config);
			EWSFileHandler.WriteToFile(new[] { new Mailbox("desk@example.com", "iq", "outlook:", false) }, EWSSaveType.Mailbox);
			// Sales\Missing has no folder in the store, while Sales\Orders does.
			EWSFileHandler.WriteToFile(new[] { new PublicFolder("missing@example.com", "iq", "pf:", false, "Sales\\Missing"),
				new PublicFolder("orders@example.com", "iq", "pf:", false, "Sales\\Orders") }, EWSSaveType.PublicFolder);
		}

		[Fact]
		public void NewMailInWatchedFoldersBecomesRequestsAcrossARestart()
		{
			// This mail exists before the first start and is not among the expected requests, so
			// mail that is already present must not be sent.
			DropMail("desk@example.com/Inbox", "desk@example.com", "Before the first start");
			// Counting the existing entries first lets the checks below skip everything logged
			// before this test.
			int events = EventLog.Exists("Zaldatec Exchange Service") ? new EventLog("Zaldatec Exchange Service").Entries.Count : 0;

			TestedService service = new TestedService();
			service.Start();
			DropMail("desk@example.com/Inbox", "desk@example.com", "To the desk");
			DropMail("Public Folders/Sales/Orders", "orders@example.com", "To the orders");
			// Each Uri is the record's prefix followed by the mail's path inside the store.
			Assert.Equal(new[] { "ann@example.com desk@example.com To the desk outlook:desk@example.com/Inbox/mail2.xml",
				"ann@example.com orders@example.com To the orders pf:Public Folders/Sales/Orders/mail3.xml" }, RequestsWhenThereAre(2));
			service.Halt();

			// Mail dropped while the service is stopped is expected to be sent after the restart.
			DropMail("desk@example.com/Inbox", "desk@example.com", "While stopped");
			service = new TestedService();
			service.Start();
			Assert.Equal("ann@example.com desk@example.com While stopped outlook:desk@example.com/Inbox/mail4.xml", RequestsWhenThereAre(3).Last());
			// About two more polls pass here, and the count must stay at 3, so no mail is sent
			// twice.
			Thread.Sleep(2500);
			service.Halt();
			Assert.Equal(3, Server.Requests.Count);

			EventLogEntry[] written = new EventLog("Zaldatec Exchange Service").Entries.Cast<EventLogEntry>().Skip(events).ToArray();
			// One warning per start for the public folder that cannot be found, so two over the
			// two runs.
			Assert.Equal(2, written.Count(e => e.EntryType == EventLogEntryType.Warning && e.Message.Contains("Public folder Sales\\Missing not found")));
			Assert.Equal(4, written.Count(e => e.EntryType == EventLogEntryType.Information));
		}

		[Fact]
		public void RefusedWatermarkSubscribesFromNow()
		{
			EWSFileHandler.CreateSubscriptionFolder();
			// The watermark is not valid, so the service must still subscribe and deliver mail
			// that arrives after it starts.
			EWSFileHandler.WriteSubscriptionInfo(new SubscriptionInfo("desk@example.com", "old", "not a watermark"), "desk@example.com");
			TestedService service = new TestedService();
			service.Start();
			DropMail("desk@example.com/Inbox", "desk@example.com", "After the start");
			Assert.Equal("ann@example.com desk@example.com After the start outlook:desk@example.com/Inbox/mail1.xml", RequestsWhenThereAre(1).Single());
			service.Halt();
		}
	}
}
