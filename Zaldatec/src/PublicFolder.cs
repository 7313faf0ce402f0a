using System;

namespace Zaldatec
{
	/// <summary>
	/// A mailbox entry that also names a folder path, used for shared folders.
	/// </summary>
	[Serializable]
	public class PublicFolder : Mailbox
	{
		public string folderPath;

		/// <summary>
		/// Parameterless constructor kept so the type can be deserialized.
		/// </summary>
		public PublicFolder() { }

		/// <summary>
		/// Sets the inherited mailbox fields directly instead of chaining to a Mailbox constructor.
		/// </summary>
		public PublicFolder(string emailAddress, string iqAddress, string openCommand, bool sentMailCopy, string folderPath)
		{
			this.emailAddress = emailAddress;
			this.iqAddress = iqAddress;
			this.openCommand = openCommand;
			this.sentMailCopy = sentMailCopy;
			this.folderPath = folderPath;
		}

		/// <summary>
		/// Constructor overloads chain, so each one only sets the fields it adds.
		/// </summary>
		public PublicFolder(string emailAddress, string iqAddress, string openCommand, bool sentMailCopy, string folderPath,
			bool sendCopyToAddress, string copyToAddress) : this(emailAddress, iqAddress, openCommand, sentMailCopy, folderPath)
		{
			this.sendCopyToAddress = sendCopyToAddress;
			this.copyToAddress = copyToAddress;
		}

		public PublicFolder(string emailAddress, string iqAddress, string openCommand, bool sentMailCopy, string folderPath,
			bool sendCopyToAddress, string copyToAddress, bool useDefaultConfiguration) : this(
				emailAddress, iqAddress, openCommand, sentMailCopy,folderPath, sendCopyToAddress, copyToAddress)
		{
			this.useDefaultConfiguration = useDefaultConfiguration;
		}
	}
}
