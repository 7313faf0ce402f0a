/*
 * Tests how EventLogMessage builds its text and that EventMessageHandler and EventLogMessage write
 * entries of the right type, id and category to the Windows event log. It also tests that
 * CategoryMessageFile registers a category count read from a message file. The assembly attribute
 * turns off parallel runs, since the tests share the static event source and machine-wide log and
 * registry state. The last two tests need an event log and rights to write under
 * HKEY_LOCAL_MACHINE.
 */
using System;
using System.Data.SqlClient;
using System.Diagnostics;
using System.IO;
using System.Linq;
using Microsoft.Win32;
using Xunit;
using Zaldatec.ErrorHandling;

[assembly: CollectionBehavior(DisableTestParallelization = true)]

namespace Zaldatec.Tests
{
	public class ErrorHandlingTests
	{
		/// <summary>
		/// The expected texts use Environment.NewLine, matching the line breaks EventLogMessage
		/// writes on the running platform.
		/// </summary>
		static readonly string NL = Environment.NewLine;

		[Fact]
		public void MessageTextHasSectionsAndNoStraySemicolons()
		{
			// The expected text shows several rules. Each semicolon inside the parts, keys and
			// values becomes a colon, and values are trimmed. A semicolon closes each section's
			// last info line, and debug entries sit apart by blank lines under their own heading.
			EventLogMessage message = new EventLogMessage("static; text", "dynamic;");
			message.AddInfoKeyEntry(InformationKey.Method, " Run;Now ");
			message.AddInfoKeyEntry("Key;", "value");
			message.AddDebugEntry(InformationKey.StackTrace, "trace");
			message.AddDebugEntry("Second", "entry");

			Assert.Equal("static: text dynamic:;" + NL + NL + "Method = Run:Now;" + NL + "Key: = value;" + NL + NL +
				"[ Debug Information ]" + NL + NL + "StackTrace = trace" + NL + NL + "Second = entry;4", message.ToString());
		}

		[Fact]
		public void MessageWithoutEntriesHasNoSeverityAndClearEmptiesIt()
		{
			// With ErrorMessage null and no entries only the static text remains, with no closing
			// suffix. Clear then removes the static text as well, giving an empty string.
			EventLogMessage message = new EventLogMessage("static");
			message.ErrorMessage = null;
			Assert.Equal("static", message.ToString());

			message.AddDebugEntry("Key", "value");
			message.Clear();
			Assert.Equal("", message.ToString());
		}

		[Fact]
		public void EventsAreWrittenWithTypeCategoryAndText()
		{
			// Entries are written and read back under a test source, apart from the service's own.
			EventMessageHandler.source = "Event Tests";
			try { EventMessageHandler.InitializeLog(); }
			catch (NotSupportedException) { }   // Mono refuses the log size once the source exists

			SqlException sqlException = null;
			// Nothing listens on port 1 of the loopback, so Open fails within the two-second
			// timeout and yields a real SqlException, a type with no public constructor.
			try { new SqlConnection("Server=127.0.0.1,1;Connect Timeout=2;User Id=x;Password=y").Open(); }
			catch (SqlException e) { sqlException = e; }

			EventLog log = new EventLog(EventMessageHandler.source);
			// Only entries after this count are checked, so entries left by earlier runs do not
			// matter.
			int before = log.Entries.Count;
			EventMessageHandler.CreateInformationEvent("Start", "service started");
			EventMessageHandler.CreateWarningEvent("Subscribe", "folder missing");
			EventMessageHandler.CreateExceptionEvent("Poll", new InvalidOperationException("poll failed"));
			EventMessageHandler.CreateSQLExceptionEvent("Query", sqlException);
			new EventLogMessage("plain").WriteToEventLog(EventMessageHandler.source);
			new EventLogMessage("typed").WriteToEventLog(EventMessageHandler.source, EventLogEntryType.Warning);
			new EventLogMessage("numbered").WriteToEventLog(EventMessageHandler.source, EventLogEntryType.Error, 7);
			new EventLogMessage("mail").WriteToEventLog(EventMessageHandler.source, EventLogEntryType.Information, 8, EventLogCategory.EMail);

			EventLogEntry[] entries = new EventLog(EventMessageHandler.source).Entries.Cast<EventLogEntry>().Skip(before).ToArray();
			// Four events come from the handler and four from direct writes.
			Assert.Equal(8, entries.Length);
			Assert.Equal(EventLogEntryType.Information, entries[0].EntryType);
			Assert.Contains("Zaldatec Exchange Service: information", entries[0].Message);
			Assert.Contains("service started;" + NL + NL + "Method = Start;4", entries[0].Message);
			Assert.Equal(EventLogEntryType.Warning, entries[1].EntryType);
			Assert.Contains("folder missing;" + NL + NL + "Method = Subscribe;4", entries[1].Message);
			Assert.Equal(EventLogEntryType.Error, entries[2].EntryType);
			Assert.Contains("ExceptionType = System.InvalidOperationException;" + NL + "Method = Poll", entries[2].Message);
			Assert.Equal(EventLogEntryType.Error, entries[3].EntryType);
			Assert.Contains("ExceptionType = System.Data.SqlClient.SqlException", entries[3].Message);
			Assert.Contains("SqlErrorMessage 1 = The ", entries[3].Message);
			// InstanceId comes from the third argument and the category from the fourth, EMail
			// giving category number 16. Without them both are 0.
			Assert.Equal(new[] { "Information 0 0 plain", "Warning 0 0 typed", "Error 7 0 numbered", "Information 8 16 mail" },
				entries.Skip(4).Select(e => e.EntryType + " " + e.InstanceId + " " + e.CategoryNumber + " " + e.Message));
		}

		[Fact]
		public void CategoryCountIsReadFromTheMessageFileAndRegistered()
		{
			// Some leading bytes, the marker, two length-prefixed records and the zero that ends them.
			byte[] marker = { 20, 0, 1, 0, 78, 0, 111, 0, 110, 0, 101, 0, 13, 0, 10, 0, 0, 0, 0, 0 };
			byte[] records = { 6, 0, 1, 0, 65, 0, 8, 0, 1, 0, 66, 0, 67, 0, 0, 0 };
			// Written to a new temp file so that Register reads a real file path.
			FileInfo file = new FileInfo(Path.GetTempFileName());
			File.WriteAllBytes(file.FullName, new byte[] { 77, 90, 20, 0, 7 }.Concat(marker).Concat(records).ToArray());

			// Register reads the file and writes CategoryCount and CategoryMessageFile under the
			// Eventlog\Flex key named by its first argument.
			CategoryMessageFile.Register("Zaldatec Category Test", file);

			// A missing key makes key null, so the asserts below throw instead of failing.
			using (RegistryKey key = Registry.LocalMachine.OpenSubKey("SYSTEM\\CurrentControlSet\\Services\\Eventlog\\Flex\\Zaldatec Category Test"))
			{
				Assert.Equal(2, key.GetValue("CategoryCount"));
				Assert.Equal(file.FullName, key.GetValue("CategoryMessageFile"));
			}
			// Removing the key returns the registry to its state before the test, so the next run
			// registers from scratch.
			Registry.LocalMachine.DeleteSubKeyTree("SYSTEM\\CurrentControlSet\\Services\\Eventlog\\Flex\\Zaldatec Category Test");
		}
	}
}
