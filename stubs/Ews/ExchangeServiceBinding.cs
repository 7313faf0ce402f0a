// Stand-in for the generated EWS proxy and the Exchange server it talks to, neither of which can be
// had here. Its Exchange is a mail-store folder named by Url (a path or a file: URI):
//   <store>/<mailbox address>/Inbox/ and <store>/Public Folders/<folder>/<subfolder>/...
// with one file per mail, the XmlSerializer form of MessageType. Folder and item ids are paths
// relative to the store. A mail arrives when its file is written; a watermark is the arrival time
// (file write time in UTC ticks) of the newest mail already reported.
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Net;
using System.Xml.Serialization;

namespace Zaldatec.ews
{
	public class ExchangeServiceBinding
	{
		public string Url;
		public ICredentials Credentials;
		public RequestServerVersion RequestServerVersionValue;

		// Pull subscriptions by id, each on the id of its folder; they last as long as this server.
		private readonly Dictionary<string, string> subscriptions = new Dictionary<string, string>();
		private static readonly XmlSerializer mailSerializer = new XmlSerializer(typeof(MessageType));

		public GetFolderResponseType GetFolder(GetFolderType request)
		{
			return new GetFolderResponseType { ResponseMessages = Messages(request.FolderIds.Select(IdOf).Select(id => Directory.Exists(InStore(id))
				? new FolderInfoResponseMessageType { Folders = new[] { Folder(id) } } : Error("The folder " + id + " was not found."))) };
		}

		public FindFolderResponseType FindFolder(FindFolderType request)
		{
			return new FindFolderResponseType { ResponseMessages = Messages(request.ParentFolderIds.Select(IdOf).Select(id => Directory.Exists(InStore(id))
				? new FindFolderResponseMessageType { RootFolder = new FindFolderParentType {
					Folders = Directory.GetDirectories(InStore(id)).Select(child => Folder(id + "/" + Path.GetFileName(child))).ToArray() } }
				: Error("The folder " + id + " was not found."))) };
		}

		public SubscribeResponseType Subscribe(SubscribeType request)
		{
			PullSubscriptionRequestType pull = (PullSubscriptionRequestType)request.Item;
			string folderId = IdOf(pull.FolderIds[0]);
			long watermark = 0;
			ResponseMessageType message;
			if (!Directory.Exists(InStore(folderId))) message = Error("The folder " + folderId + " was not found.");
			else if (pull.Watermark != null && !long.TryParse(pull.Watermark, out watermark)) message = Error("The watermark " + pull.Watermark + " is invalid.");
			else
			{
				string subscriptionId = Guid.NewGuid().ToString();
				subscriptions[subscriptionId] = folderId;
				// Without a watermark the subscription starts from now: the mails already there are not reported.
				message = new SubscribeResponseMessageType { SubscriptionId = subscriptionId,
					Watermark = pull.Watermark ?? Mails(folderId).Select(ArrivalOf).DefaultIfEmpty(0).Max().ToString() };
			}
			return new SubscribeResponseType { ResponseMessages = Messages(new[] { message }) };
		}

		public GetEventsResponseType GetEvents(GetEventsType request)
		{
			string folderId;
			ResponseMessageType message = Error("The subscription " + request.SubscriptionId + " was not found.");
			if (subscriptions.TryGetValue(request.SubscriptionId, out folderId))
			{
				long watermark = long.Parse(request.Watermark);
				message = new GetEventsResponseMessageType { Notification = new NotificationType {
					Items = Mails(folderId).Where(mail => ArrivalOf(mail) > watermark).Select(mail => new BaseObjectChangedEventType {
						Item = new ItemIdType { Id = folderId + "/" + mail.Name },
						ParentFolderId = new FolderIdType { Id = folderId },
						Watermark = ArrivalOf(mail).ToString() }).ToArray() } };
			}
			return new GetEventsResponseType { ResponseMessages = Messages(new[] { message }) };
		}

		public GetItemResponseType GetItem(GetItemType request)
		{
			return new GetItemResponseType { ResponseMessages = Messages(request.ItemIds.Cast<ItemIdType>().Select(itemId => File.Exists(InStore(itemId.Id))
				? new ItemInfoResponseMessageType { Items = new ArrayOfRealItemsType { Items = new ItemType[] { ReadMail(itemId) } } }
				: Error("The item " + itemId.Id + " was not found."))) };
		}

		private string InStore(string id)
		{
			return Path.Combine(Url.StartsWith("file:") ? new Uri(Url).LocalPath : Url, id);
		}

		private static string IdOf(BaseFolderIdType folder)
		{
			DistinguishedFolderIdType distinguished = folder as DistinguishedFolderIdType;
			if (distinguished == null) return ((FolderIdType)folder).Id;
			return distinguished.Id == DistinguishedFolderIdNameType.inbox ? distinguished.Mailbox.EmailAddress + "/Inbox" : "Public Folders";
		}

		private static BaseFolderType Folder(string id)
		{
			return new BaseFolderType { FolderId = new FolderIdType { Id = id }, DisplayName = Path.GetFileName(id) };
		}

		// The mails of a folder in the order they arrived.
		private IEnumerable<FileInfo> Mails(string folderId)
		{
			return new DirectoryInfo(InStore(folderId)).GetFiles().OrderBy(mail => ArrivalOf(mail)).ThenBy(mail => mail.Name);
		}

		private static long ArrivalOf(FileInfo mail)
		{
			return mail.LastWriteTimeUtc.Ticks;
		}

		private MessageType ReadMail(ItemIdType itemId)
		{
			using (StreamReader reader = new StreamReader(InStore(itemId.Id)))
			{
				MessageType mail = (MessageType)mailSerializer.Deserialize(reader);
				mail.ItemId = itemId;
				return mail;
			}
		}

		private static ArrayOfResponseMessagesType Messages(IEnumerable<ResponseMessageType> messages)
		{
			return new ArrayOfResponseMessagesType { Items = messages.ToArray() };
		}

		private static ResponseMessageType Error(string text)
		{
			return new ResponseMessageType { ResponseClass = ResponseClassType.Error, MessageText = text };
		}
	}
}
