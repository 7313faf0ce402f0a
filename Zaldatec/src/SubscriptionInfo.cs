using Zaldatec.ews;
using System;

namespace Zaldatec
{
	/// <summary>
	/// Serializable record of a mailbox's subscription id and last watermark, so polling can pick
	/// up where it stopped.
	/// </summary>
	[Serializable]
	public class SubscriptionInfo
	{
		public string emailAddress;
		public string subscriptionId;
		public string watermark;

		public SubscriptionInfo() { }

		public SubscriptionInfo(string emailAddress, string subscriptionId, string watermark) : this()
		{
			this.emailAddress = emailAddress;
			this.subscriptionId = subscriptionId;
			this.watermark = watermark;
		}
	}
}
