using Zaldatec.ews;
using System;

namespace Zaldatec
{
	/// <summary>
	/// Serializable set of file paths for mailboxes, public folders, subscription state and general
	/// configuration.
	/// </summary>
	[Serializable]
	public class FileConfig
	{
		public string MailboxesPath;
		public string PublicFolderPath;
		public string SubscriptionPath;
		public string ConfigPath;

		/// <summary>
		/// Parameterless constructor kept so the type can be deserialized.
		/// </summary>
		public FileConfig() { }

		public FileConfig(string MailboxesPath, string PublicFolderPath, string SubscriptionPath, string ConfigPath)
		{
			this.MailboxesPath = MailboxesPath;
			this.PublicFolderPath = PublicFolderPath;
			this.SubscriptionPath = SubscriptionPath;
			this.ConfigPath = ConfigPath;
		}
	}
}
