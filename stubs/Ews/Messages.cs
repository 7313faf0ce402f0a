// Stand-in for the generated EWS proxy (Exchange Web Services), which cannot be had here: the
// request and response types of the calls ExchangeServiceBinding answers, with only the members the
// service uses.
namespace Zaldatec.ews
{
	public enum ExchangeVersionType { Exchange2007, Exchange2007_SP1, Exchange2010, Exchange2010_SP1, Exchange2010_SP2, Exchange2013 }

	public class RequestServerVersion
	{
		public ExchangeVersionType Version;
	}

	public enum DefaultShapeNamesType { IdOnly, Default, AllProperties }

	/// <summary>
	/// Only Shallow and Deep exist here; the generated EWS proxy's traversal enum also has
	/// SoftDeleted.
	/// </summary>
	public enum FolderQueryTraversalType { Shallow, Deep }

	public class FolderResponseShapeType
	{
		public DefaultShapeNamesType BaseShape;
	}

	public class ItemResponseShapeType
	{
		public DefaultShapeNamesType BaseShape;
	}

	public class GetFolderType
	{
		public FolderResponseShapeType FolderShape;
		public BaseFolderIdType[] FolderIds;
	}

	public class FindFolderType
	{
		public FolderQueryTraversalType Traversal;
		public FolderResponseShapeType FolderShape;
		public BaseFolderIdType[] ParentFolderIds;
	}

	public class GetEventsType
	{
		public string SubscriptionId;
		public string Watermark;
	}

	public class GetItemType
	{
		public ItemResponseShapeType ItemShape;
		public BaseItemIdType[] ItemIds;
	}

	public enum ResponseClassType { Success, Warning, Error }

	/// <summary>
	/// Holds only the response class and text; the generated proxy's response message also carries
	/// ResponseCode and MessageXml.
	/// </summary>
	public class ResponseMessageType
	{
		public ResponseClassType ResponseClass;
		public string MessageText;
	}

	public class ArrayOfResponseMessagesType
	{
		public ResponseMessageType[] Items;
	}

	public class BaseResponseMessageType
	{
		public ArrayOfResponseMessagesType ResponseMessages;
	}

	public class GetFolderResponseType : BaseResponseMessageType { }

	public class FindFolderResponseType : BaseResponseMessageType { }

	public class SubscribeResponseType : BaseResponseMessageType { }

	public class GetEventsResponseType : BaseResponseMessageType { }

	public class GetItemResponseType : BaseResponseMessageType { }

	public class FolderInfoResponseMessageType : ResponseMessageType
	{
		public BaseFolderType[] Folders;
	}

	public class FindFolderParentType
	{
		public BaseFolderType[] Folders;
	}

	public class FindFolderResponseMessageType : ResponseMessageType
	{
		public FindFolderParentType RootFolder;
	}

	public class SubscribeResponseMessageType : ResponseMessageType
	{
		public string SubscriptionId;
		public string Watermark;
	}

	public class NotificationType
	{
		public BaseNotificationEventType[] Items;
	}

	public class GetEventsResponseMessageType : ResponseMessageType
	{
		public NotificationType Notification;
	}

	public class ArrayOfRealItemsType
	{
		public ItemType[] Items;
	}

	public class ItemInfoResponseMessageType : ResponseMessageType
	{
		public ArrayOfRealItemsType Items;
	}
}
