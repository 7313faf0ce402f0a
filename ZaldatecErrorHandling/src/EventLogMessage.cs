/*
 * Collects an error text and key/value entries, then formats them into one event log message and
 * writes it through the EventLog class. Semicolons separate the message's sections, so every
 * setter and entry method swaps a semicolon in caller text for a colon before storing it. The text
 * is assembled only when ToString or a WriteToEventLog overload runs, so every entry added before
 * that call appears; Clear resets the object for reuse.
 */
using System;
using System.Text;
using System.Collections.Generic;
using System.Diagnostics;

namespace	Zaldatec.ErrorHandling
{
	public class		EventLogMessage
	{
		private string		staticErrorMessage;
		private string		dynamicErrorMessage;
		/// <summary>
		/// Section separator in the generated text; the replacer is what caller text gets in its
		/// place.
		/// </summary>
		private readonly	string delimiter = ";";
		private readonly	string replacer = ":";

		private string		doubleNewLine = Environment.NewLine + Environment.NewLine;

		private List<string> infoEntries = new List<string>();
		private List<string> debugEntries = new List<string>();

		//=====================================
		public EventLogMessage()
		{
		}

		//=====================================
		public EventLogMessage(string errorMessage)
		{
			this.StaticErrorMessage = errorMessage;
		}

		//=====================================
		public EventLogMessage(string staticErrorMessage, string dynamicErrorMessage)
		{
			this.StaticErrorMessage = staticErrorMessage;
			this.DynamicErrorMessage = dynamicErrorMessage;
		}

		//=====================================
		public string ErrorMessage
		{
			get
			{
				return staticErrorMessage;
			}
			set
			{
				// A null value is ignored and keeps the previous text, so only Clear sets the
				// field back to null; ErrorMessage and StaticErrorMessage share this field.
				if (value != null)
				{
					staticErrorMessage = value.Replace(delimiter, replacer);
				}
			}
		}

		//=====================================
		public string StaticErrorMessage
		{
			get
			{
				return staticErrorMessage;
			}
			set
			{
				if (value != null)
				{
					staticErrorMessage = value.Replace(delimiter, replacer);
				}
			}
		}

		//=====================================
		public string DynamicErrorMessage
		{
			get
			{
				return dynamicErrorMessage;
			}
			set
			{
				if (value != null)
				{
					dynamicErrorMessage = value.Replace(delimiter, replacer);
				}
			}
		}

		//=====================================
		public void Clear()
		{
			this.staticErrorMessage = null;
			this.dynamicErrorMessage = null;

			infoEntries.Clear();
			debugEntries.Clear();
		}

        //=====================================
        public void AddInfoKeyEntry(InformationKey informationKey, string text)
        {
			this.AddInfoKeyEntry(informationKey.ToString(), text);
        }

		//=====================================
		public void AddInfoKeyEntry(string informationKey, string text)
		{
			// Stored as "key = text" with both sides trimmed; neither argument may be null,
			// because Replace is called on each.
			infoEntries.Add(informationKey.Replace(delimiter, replacer).Trim() + " = " + text.Replace(delimiter, replacer).Trim());
		}

        //=====================================
        public void AddDebugEntry(InformationKey informationKey, string text)
        {
			this.AddDebugEntry(informationKey.ToString(), text);
        }

		//=====================================
		public void AddDebugEntry(string informationKey, string text)
		{
			debugEntries.Add(informationKey.Replace(delimiter, replacer).Trim() + " = " + text.Replace(delimiter, replacer).Trim());
		}

		//=====================================
		private string GenerateMessage()
		{
			// Example: static text "Failed", one info entry "Method = Run" and no debug entries
			// yield "Failed;", two newlines, then "Method = Run;4".
			StringBuilder message = new StringBuilder();
			bool severityIsSet = false;

			// Get the error message
			if (staticErrorMessage != null) message.Append(staticErrorMessage);
			if (dynamicErrorMessage != null) message.Append(" " + dynamicErrorMessage);

			// Get all the information keys
			if (infoEntries.Count > 0)
			{
				// The closing delimiter and "4" suffix are added only when at least one info or
				// debug entry exists.
				severityIsSet = true;
				message.Append(delimiter + doubleNewLine);

				for (int index = 0; index < infoEntries.Count; index++)
				{
					// The last entry gets no trailing delimiter, so the next section's leading
					// delimiter is not doubled.
					if (index == infoEntries.Count - 1) message.Append(infoEntries[index]);
					else message.Append(infoEntries[index] + delimiter + Environment.NewLine);
				}
			}

			// Get all the debug info if any
			if (debugEntries.Count > 0)
			{
				// Debug entries are separated by blank lines with no delimiter between them,
				// unlike info entries.
				severityIsSet = true;

				message.Append(delimiter + doubleNewLine + "[ Debug Information ]" + doubleNewLine);

				for (int index = 0; index < debugEntries.Count; index++)
				{
					if (index == debugEntries.Count - 1) message.Append(debugEntries[index]);
					else message.Append(debugEntries[index] + doubleNewLine);
				}
			}

			// Display the severity if message contains key information
			if (severityIsSet) message.Append(delimiter + "4");

			return message.ToString();
		}

		//=====================================
		public override string ToString()
		{
			return GenerateMessage();
		}

		//=====================================
		public void WriteToEventLog(string source)
		{
			// Defaults are the Information type, event id 0, category 0 and no raw data.
			this.WriteToEventLog(source, GenerateMessage(), EventLogEntryType.Information, 0, 0, new byte[] { });
		}

		//=====================================
		public void WriteToEventLog(string source, EventLogEntryType type)
		{
			this.WriteToEventLog(source, GenerateMessage(), type, 0, 0, new byte[] { });
		}

		//=====================================
		public void WriteToEventLog(string source, EventLogEntryType type, int eventId)
		{
			this.WriteToEventLog(source, GenerateMessage(), type, eventId, 0, new byte[] { });
		}

		//=====================================
		public void WriteToEventLog(string source, EventLogEntryType type, int eventId, EventLogCategory category)
		{
			// The enum value becomes the Int16 category number; every current member, from 0 to
			// 42, fits.
			this.WriteToEventLog(source, GenerateMessage(), type, eventId, Convert.ToInt16(category), new byte[] { });
		}

		//=====================================
		private void WriteToEventLog(string source, string message, EventLogEntryType type, int eventId, Int16 category, byte[] rawData)
		{
			EventLog.WriteEntry(source, message, type, eventId, category, rawData);
		}
	}
}
