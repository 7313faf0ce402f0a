using Zaldatec.ews;
using System;

namespace Zaldatec
{
	/// <summary>
	/// Serializable configuration for one watched mailbox.
	/// </summary>
	[Serializable]
	public class Mailbox
	{
		public string emailAddress;
		public string iqAddress;
		public string openCommand;
		/// <summary>
		/// Copying mail and sending copies to another address are both off unless a constructor or
		/// caller sets them.
		/// </summary>
		public bool sentMailCopy = false;

		public bool sendCopyToAddress = false;
		public string copyToAddress;
		public string eventNotificationSubject;
		public bool useDefaultConfiguration = false;

		/// <summary>
		/// Parameterless constructor kept so the type can be deserialized.
		/// </summary>
		public Mailbox() { }

		public Mailbox(string emailAddress, string iqAddress, string openCommand, bool sentMailCopy)
		{
			this.emailAddress = emailAddress;
			this.iqAddress = iqAddress;
			this.openCommand = openCommand;
			this.sentMailCopy = sentMailCopy;
		}

		/// <summary>
		/// Constructor overloads chain, so each one only sets the fields it adds.
		/// </summary>
		public Mailbox(string emailAddress, string iqAddress, string openCommand, bool sentMailCopy,
			bool sendCopyToAddress, string copyToAddress) : this(emailAddress, iqAddress, openCommand, sentMailCopy)
		{
			this.sendCopyToAddress = sendCopyToAddress;
			this.copyToAddress = copyToAddress;
		}

		public Mailbox(string emailAddress, string iqAddress, string openCommand, bool sentMailCopy,
			bool sendCopyToAddress, string copyToAddress, bool useDefaultConfiguration) : this(
				emailAddress, iqAddress, openCommand, sentMailCopy, sendCopyToAddress, copyToAddress)
		{
			this.useDefaultConfiguration = useDefaultConfiguration;
		}
	}
}
