// Stand-in for the generated EWS proxy (Exchange Web Services), which cannot be had here: the proxy
// types the service uses, with only the members it calls. See ExchangeServiceBinding.cs.
using System;

namespace Zaldatec.ews
{
	public class EmailAddressType
	{
		public string Name;
		public string EmailAddress;
	}

	public class SingleRecipientType
	{
		public EmailAddressType Item;
	}

	public class ItemType
	{
		public ItemIdType ItemId;
		public string Subject;
		public DateTime DateTimeSent;
		public DateTime DateTimeReceived;
	}

	public class MessageType : ItemType
	{
		public SingleRecipientType Sender;
		public EmailAddressType[] ToRecipients;
		public EmailAddressType[] CcRecipients;
		public EmailAddressType[] BccRecipients;
	}

	public class BaseItemIdType { }

	public class ItemIdType : BaseItemIdType
	{
		public string Id;
	}

	public class BaseFolderIdType { }

	/// <summary>
	/// Two names only; the generated proxy has many more, such as sentitems and calendar.
	/// </summary>
	public enum DistinguishedFolderIdNameType { inbox, publicfoldersroot }

	public class DistinguishedFolderIdType : BaseFolderIdType
	{
		public DistinguishedFolderIdNameType Id;
		public EmailAddressType Mailbox;
	}

	public class FolderIdType : BaseFolderIdType
	{
		public string Id;
	}

	/// <summary>
	/// Only NewMailEvent; the proxy also has CreatedEvent, DeletedEvent and others.
	/// </summary>
	public enum NotificationEventTypeType { NewMailEvent }

	public class PullSubscriptionRequestType
	{
		public BaseFolderIdType[] FolderIds;
		public NotificationEventTypeType[] EventTypes;
		public string Watermark;
		public int Timeout;
	}

	public class SubscribeType
	{
		public object Item;
	}

	public class BaseNotificationEventType
	{
		public string Watermark;
	}

	public class BaseObjectChangedEventType : BaseNotificationEventType
	{
		public object Item;
		public FolderIdType ParentFolderId;
	}

	public class BaseFolderType
	{
		public FolderIdType FolderId;
		public string DisplayName;
	}
}
