/*
 * Static helpers that build an EventLogMessage with a fixed service heading, the caller's text and
 * a Method entry, then write it under the shared source. The source field must be set before any
 * call, and InitializeLog, run with enough rights, registers that source in a log of the same name
 * and sizes that log.
 */
using System;
using System.Diagnostics;

namespace	Zaldatec.ErrorHandling
{
	public static class		EventMessageHandler
	{
		public static string	source;

		//=====================================================
		public static void	CreateInformationEvent(string method, string information)
		{
			// Both parts start with a newline, so the heading and the text each begin on their own
			// line in the entry.
			EventLogMessage	eventLogMessage = new EventLogMessage() {
				StaticErrorMessage	= "\nZaldatec Exchange Service: information",
				DynamicErrorMessage = "\n" + information
			};

			eventLogMessage.AddInfoKeyEntry(InformationKey.Method, method);
			eventLogMessage.WriteToEventLog(source, EventLogEntryType.Information);
		}

		//=====================================================
		public static void	CreateWarningEvent(string method, string information)
		{
			EventLogMessage	eventLogMessage = new EventLogMessage() {
				StaticErrorMessage	= "\nZaldatec Exchange Service: warning",
				DynamicErrorMessage = "\n" + information
			};

			eventLogMessage.AddInfoKeyEntry(InformationKey.Method, method);
			eventLogMessage.WriteToEventLog(source, EventLogEntryType.Warning);
		}

		//=====================================================
		public static void	CreateExceptionEvent(string method, Exception ex)
		{
			// ex.ToString() already holds the message and stack trace; the type name is added
			// again as a separate entry.
			EventLogMessage	eventLogMessage = new EventLogMessage() {
				StaticErrorMessage	= "\nZaldatec Exchange Service: error",
				DynamicErrorMessage = "\n" + ex.ToString()
			};

			eventLogMessage.AddInfoKeyEntry(InformationKey.ExceptionType, ex.GetType().ToString());
			eventLogMessage.AddInfoKeyEntry(InformationKey.Method, method);
			eventLogMessage.WriteToEventLog(source, EventLogEntryType.Error);
		}

		//=====================================================
		public static void	CreateSQLExceptionEvent(string method, System.Data.SqlClient.SqlException sex)
		{
			EventLogMessage eventLogMessage = new EventLogMessage();
			eventLogMessage.StaticErrorMessage	= "\nZaldatec Exchange Service: error";
			eventLogMessage.DynamicErrorMessage = "\n" + sex.ToString();

			eventLogMessage.AddInfoKeyEntry(InformationKey.ExceptionType, sex.GetType().ToString());
			eventLogMessage.AddInfoKeyEntry(InformationKey.Method, method);
			eventLogMessage.AddDebugEntry(InformationKey.StackTrace, sex.StackTrace);

			// One debug entry per SqlError, numbered from 1; Class is the SQL Server severity
			// level.
			for (int index = 0; index < sex.Errors.Count; index++)
			{
				eventLogMessage.AddDebugEntry("SqlErrorMessage " + (1 + index), 
						"The " + sex.Errors[index].Source + " has received a severity " + sex.Errors[index].Class + 
						", state " + sex.Errors[index].State + 
						" error number " + sex.Errors[index].Number + 
						" on line " + sex.Errors[index].LineNumber + 
						" of procedure " + sex.Errors[index].Procedure + 
						" on server " + sex.Errors[index].Server +
						": " + sex.Errors[index].Message);
			}

			eventLogMessage.WriteToEventLog(source, EventLogEntryType.Error);
		}

		//=====================================================
		public static void	InitializeLog()
		{
			// Creating a source needs administrative rights; when the source already exists,
			// creation is skipped.
			if (!System.Diagnostics.EventLog.SourceExists(source)) System.Diagnostics.EventLog.CreateEventSource(source, source);

			using (System.Diagnostics.EventLog eventLog = new System.Diagnostics.EventLog(source) { MaximumKilobytes = 16384 })
			{
				// Caps the log at 16384 KB and overwrites the oldest entries when it is full.
				eventLog.ModifyOverflowPolicy(OverflowAction.OverwriteAsNeeded, 7);
				eventLog.Source = source;
			}
		}
	}
}
