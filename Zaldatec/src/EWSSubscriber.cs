using Zaldatec.ews;
using System;

namespace Zaldatec
{
	/// <summary>
	/// Serializable configuration for one watched mailbox or public folder, plus the EWS pull
	/// subscription state kept for it between polls.
	/// </summary>
	[Serializable]
	public class EWSSubscriber : PublicFolder
	{
		public string subscriptionId = "";
		public string watermark = "";
		public bool publicFolder = false;
		public bool enabledSubscription;
		public string monitoredFolderId;
		public DateTime lastActivity = DateTime.MinValue;

		/// <summary>
		/// Defaults give empty strings rather than null, with "outlook:" as the open command.
		/// </summary>
		public EWSSubscriber()
		{
			emailAddress = "";
			folderPath = "";
			iqAddress = "";
			openCommand = "outlook:";
			sentMailCopy = false;
			publicFolder = false;
		}

		public EWSSubscriber(Mailbox mbx)
		{
			emailAddress = mbx.emailAddress;
			// Null, not empty, so a mailbox subscriber can be told apart from a public folder
			// whose path is blank.
			folderPath = null;
			iqAddress = mbx.iqAddress;
			openCommand = mbx.openCommand;
			sentMailCopy = mbx.sentMailCopy;
			publicFolder = false;
			enabledSubscription = true;
			useDefaultConfiguration = mbx.useDefaultConfiguration;
			eventNotificationSubject = mbx.eventNotificationSubject;
		}

		public EWSSubscriber(PublicFolder pf)
		{
			emailAddress = pf.emailAddress;
			folderPath = pf.folderPath;
			iqAddress = pf.iqAddress;
			openCommand = pf.openCommand;
			sentMailCopy = pf.sentMailCopy;
			publicFolder = true;
			enabledSubscription = true;
			useDefaultConfiguration = pf.useDefaultConfiguration;
			eventNotificationSubject = pf.eventNotificationSubject;
		}

		/// <summary>
		/// Same request as the overload below, but carrying a watermark so the subscription can
		/// resume after the last event already seen.
		/// </summary>
		public SubscribeType SetupSubscription(FolderIdType fId, int subscriptionTimeout, string watermark)
		{
			SubscribeType subscribe = SetupSubscription(fId, subscriptionTimeout);
			// The cast holds because the overload below always sets Item to a
			// PullSubscriptionRequestType.
			PullSubscriptionRequestType pullSubscription = (PullSubscriptionRequestType)subscribe.Item;
			pullSubscription.Watermark = watermark;
			subscribe.Item = pullSubscription;
			monitoredFolderId = fId.Id;
			return subscribe;
		}

		/// <summary>
		/// Builds a pull subscription for new-mail events only, on exactly one folder;
		/// monitoredFolderId is recorded before the request is sent.
		/// </summary>
		public SubscribeType SetupSubscription(FolderIdType fId, int subscriptionTimeout)
		{
			monitoredFolderId = fId.Id;
			// The first step is to create the pull subscription request
			SubscribeType s = new SubscribeType();
			PullSubscriptionRequestType psrt = new PullSubscriptionRequestType();
			psrt.FolderIds = new BaseFolderIdType[1];
			psrt.FolderIds[0] = fId;
			psrt.EventTypes = new NotificationEventTypeType[1];
			psrt.EventTypes[0] = NotificationEventTypeType.NewMailEvent;
			// The timeout is passed through unchecked.
			psrt.Timeout = subscriptionTimeout;
			s.Item = psrt;
			return s;
		}
	}
}
