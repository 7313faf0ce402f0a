/*
 * Runs as a Windows service that, on start, reads its config files, builds one EWS binding and
 * pull-subscribes to the inbox of each saved mailbox and to each saved public folder. A timer
 * calls Poll every PollingFrequency seconds. Holding a lock on the subscriber list, Poll gets each
 * enabled subscription's new-mail events and saves its watermark, then fetches each mail and hands
 * it to the REST client's queue. A queued event finds its subscriber again by list index, which
 * holds because the list is built once in OnStart and not changed after. Id and watermark are
 * saved on subscribe, after each poll and on stop, so a later Subscribe can resume from them.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Net;
using System.ServiceProcess;
using System.Timers;
using Zaldatec.ErrorHandling;
using Zaldatec.ews;

namespace Zaldatec.SOAPService
{
	/// <summary>
	/// The Windows service: subscribes to every watched mailbox and public folder, and every
	/// PollingFrequency seconds puts each new mail into the contact-centre request queue.
	/// </summary>
	public class ZaldatecExchangeService : ServiceBase
	{
		// Minutes the server keeps a pull subscription without GetEvents.
		private const int subscriptionTimeout = 30;

		/// <summary>
		/// Read in OnStart and passed by ref to each EWSEmail, which takes its defaults and
		/// recipient validation flags from it.
		/// </summary>
		private Config config;
		/// <summary>
		/// The one binding every EWS call goes through; its Url and server version come from
		/// config.
		/// </summary>
		private ExchangeServiceBinding binding;
		/// <summary>
		/// One entry per saved mailbox, then per saved public folder; the list is also the lock
		/// that keeps Poll and OnStop from running at once.
		/// </summary>
		private List<EWSSubscriber> subscribers = new List<EWSSubscriber>();
		private Timer timer;

		public ZaldatecExchangeService()
		{
			// The event source gets the service name here, before OnStart initializes the log and
			// before any event is written.
			ServiceName = EventMessageHandler.source = "Zaldatec Exchange Service";
		}

		static void Main()
		{
			// Run blocks while the service control manager calls OnStart and OnStop.
			ServiceBase.Run(new ZaldatecExchangeService());
		}

		protected override void OnStart(string[] args)
		{
			// log4net is configured first so that the log calls below, including the one in the
			// catch, have somewhere to write.
			log4net.Config.XmlConfigurator.Configure(new FileInfo(EWSFileHandler.GetFilePath(EWSSaveType.Log)));
			try
			{
				EventMessageHandler.InitializeLog();
			}
			catch (Exception e)
			{
				// Mono refuses to set the log size.
				log.Error(e.ToString());
			}
			if (!EWSFileHandler.LoadFileConfig()) EWSFileHandler.CreateFileConfig();
			// A null from LoadConfig means a new config is made by CreateConfig.
			config = EWSFileHandler.LoadConfig() ?? EWSFileHandler.CreateConfig();
			EWSFileHandler.CreateSubscriptionFolder();
			// The REST client is set up once, before the timer can start any Poll that enqueues
			// mail.
			EvrenixRestClient.Initialize(config.EmailServiceUrl, config.CustomerKey, config.UserName, config.PassWord);

			// "Exchange Server 2007 SP1" names Exchange2007_SP1.
			binding = new ExchangeServiceBinding
			{
				Url = config.ServiceUrl,
				Credentials = CredentialCache.DefaultNetworkCredentials,
				RequestServerVersionValue = new RequestServerVersion { Version = (ExchangeVersionType)Enum.Parse(typeof(ExchangeVersionType),
					config.ExchangeVersion.Replace("Exchange Server ", "Exchange").Replace(' ', '_')) }
			};
			// Mailboxes come first, then public folders; a subscriber's place in this list is the
			// index Poll stores in each queued event.
			subscribers = EWSFileHandler.ReadFromFile(EWSSaveType.Mailbox).Select(mailbox => new EWSSubscriber((Mailbox)mailbox))
				.Concat(EWSFileHandler.ReadFromFile(EWSSaveType.PublicFolder).Select(folder => new EWSSubscriber((PublicFolder)folder))).ToList();
			// Subscribe catches its own exceptions, so one bad folder only leaves that subscriber
			// disabled and the others still subscribe.
			subscribers.ForEach(Subscribe);

			// PollingFrequency is in seconds: 30 gives an interval of 30000 ms. A value of 0 or
			// less makes the Timer constructor throw.
			timer = new Timer(config.PollingFrequency * 1000);
			// Elapsed runs on a pool thread each interval, and a slow Poll can overlap the next
			// tick; Poll's lock keeps such runs apart.
			timer.Elapsed += (sender, e) => Poll();
			timer.Start();
			// With four folders, one of them not found, this reads "watching 3 of 4 folders".
			EventMessageHandler.CreateInformationEvent("OnStart", "Started, watching " + subscribers.Count(s => s.enabledSubscription) + " of " + subscribers.Count + " folders.");
		}

		protected override void OnStop()
		{
			timer.Stop();
			// Timer.Stop does not wait for a Poll already running; taking the lock makes the final
			// save wait until that Poll ends.
			lock (subscribers)
			{
				// Only enabled subscribers are saved; a disabled one keeps whatever subscription
				// file it had.
				foreach (EWSSubscriber subscriber in subscribers.Where(s => s.enabledSubscription))
					EWSFileHandler.WriteSubscriptionInfo(InfoOf(subscriber), subscriber.emailAddress);
			}
			EventMessageHandler.CreateInformationEvent("OnStop", "Stopped.");
		}

		/// <summary>
		/// Subscribes to new mail in the subscriber's folder, resuming from its saved watermark when
		/// the server takes it. A folder that is not found disables the subscriber.
		/// </summary>
		private void Subscribe(EWSSubscriber subscriber)
		{
			try
			{
				// The publicFolder flag chooses between walking folderPath and looking up the
				// inbox of emailAddress.
				EWSSearchData search = subscriber.publicFolder ? FindPublicFolder(subscriber.folderPath) : FindInbox(subscriber.emailAddress);
				subscriber.enabledSubscription = search.foundFolder;
				if (!search.foundFolder)
				{
					EventMessageHandler.CreateWarningEvent("Subscribe", search.description);
					return;
				}

				// Subscription info is filed under emailAddress, for public folders as well.
				SubscriptionInfo saved = EWSFileHandler.ReadSubscriptionInfo(subscriber.emailAddress);
				// With no saved info no resume is tried: response stays null and only the fresh
				// subscription below is made.
				ResponseMessageType response = saved == null ? null
					: binding.Subscribe(subscriber.SetupSubscription(search.folder, subscriptionTimeout, saved.watermark)).ResponseMessages.Items[0];
				if (response == null || response.ResponseClass != ResponseClassType.Success)
				{
					if (response != null) log.Warn("Saved watermark refused for " + subscriber.emailAddress + ": " + response.MessageText);
					// A refused watermark is removed from file before subscribing without one, so
					// it is not offered again.
					EWSFileHandler.DeleteSubscriptionInfo(subscriber.emailAddress);
					response = binding.Subscribe(subscriber.SetupSubscription(search.folder, subscriptionTimeout)).ResponseMessages.Items[0];
				}

				// A response of any other type makes this cast throw, which the catch below turns
				// into a disabled subscriber.
				SubscribeResponseMessageType subscription = (SubscribeResponseMessageType)response;
				subscriber.subscriptionId = subscription.SubscriptionId;
				subscriber.watermark = subscription.Watermark;
				EWSFileHandler.WriteInitialSubscriptionInfo(InfoOf(subscriber), subscriber.emailAddress);
			}
			catch (Exception e)
			{
				// Poll skips disabled subscribers and re-subscribes only enabled ones, so a
				// subscriber disabled here stays so until the service restarts.
				subscriber.enabledSubscription = false;
				Report("Subscribe", e);
			}
		}

		private EWSSearchData FindInbox(string emailAddress)
		{
			ResponseMessageType response = binding.GetFolder(new GetFolderType
			{
				FolderShape = new FolderResponseShapeType { BaseShape = DefaultShapeNamesType.IdOnly },
				FolderIds = new BaseFolderIdType[] { new DistinguishedFolderIdType { Id = DistinguishedFolderIdNameType.inbox, Mailbox = new EmailAddressType { EmailAddress = emailAddress } } }
			}).ResponseMessages.Items[0];

			// A failed GetFolder is reported as a folder not found, carrying the server's text.
			if (response.ResponseClass != ResponseClassType.Success) return new EWSSearchData(null, false, "Inbox of " + emailAddress + " not found: " + response.MessageText);
			return new EWSSearchData(((FolderInfoResponseMessageType)response).Folders[0].FolderId, true, "Inbox of " + emailAddress);
		}

		/// <summary>
		/// Walks the folder path ("Sales\Orders") down from the public folders root.
		/// </summary>
		private EWSSearchData FindPublicFolder(string folderPath)
		{
			BaseFolderIdType parent = new DistinguishedFolderIdType { Id = DistinguishedFolderIdNameType.publicfoldersroot };
			// "Sales\Orders" is walked as Sales then Orders; empty entries are dropped, so
			// "\Sales\\Orders\" walks the same path.
			foreach (string name in folderPath.Split(new[] { '\\' }, StringSplitOptions.RemoveEmptyEntries))
			{
				ResponseMessageType response = binding.FindFolder(new FindFolderType
				{
					Traversal = FolderQueryTraversalType.Shallow,
					FolderShape = new FolderResponseShapeType { BaseShape = DefaultShapeNamesType.Default },
					ParentFolderIds = new[] { parent }
				}).ResponseMessages.Items[0];

				// A failed FindFolder counts as no match. Among children whose display names
				// match, compared ignoring case, the first is taken.
				BaseFolderType child = response.ResponseClass != ResponseClassType.Success ? null
					: ((FindFolderResponseMessageType)response).RootFolder.Folders.FirstOrDefault(folder => string.Equals(folder.DisplayName, name, StringComparison.OrdinalIgnoreCase));
				if (child == null) return new EWSSearchData(null, false, "Public folder " + folderPath + " not found: no folder " + name);
				parent = child.FolderId;
			}
			// An empty path never enters the loop, so parent is still the root's distinguished id,
			// not a FolderIdType, and the folder counts as not found.
			return new EWSSearchData(parent as FolderIdType, parent is FolderIdType, "Public folder " + folderPath);
		}

		/// <summary>
		/// Gets the new-mail events of every subscription, saves the watermarks, then puts each new
		/// mail into the request queue.
		/// </summary>
		private void Poll()
		{
			lock (subscribers)
			{
				// Events are gathered for all subscribers before any mail is fetched; each keeps
				// the list index of its subscriber.
				List<EWSQueuedEvent> queue = new List<EWSQueuedEvent>();
				for (int index = 0; index < subscribers.Count; index++)
				{
					EWSSubscriber subscriber = subscribers[index];
					if (!subscriber.enabledSubscription) continue;
					try
					{
						ResponseMessageType response = binding.GetEvents(new GetEventsType { SubscriptionId = subscriber.subscriptionId, Watermark = subscriber.watermark }).ResponseMessages.Items[0];
						if (response.ResponseClass != ResponseClassType.Success)
						{
							// The server no longer knows the subscription: subscribe again from the saved watermark.
							log.Warn("GetEvents for " + subscriber.emailAddress + ": " + response.MessageText);
							// Subscribe reads the watermark saved at the end of the last good
							// poll; this subscriber's events wait for the next tick.
							Subscribe(subscriber);
							continue;
						}
						// Notification items of any other event type are skipped.
						foreach (BaseObjectChangedEventType newMail in ((GetEventsResponseMessageType)response).Notification.Items.OfType<BaseObjectChangedEventType>())
						{
							queue.Add(new EWSQueuedEvent(newMail, index));
							// After the loop the watermark holds the last event's value.
							subscriber.watermark = newMail.Watermark;
							subscriber.lastActivity = DateTime.Now;
						}
						// Saved before any mail is fetched: the watermark has already moved past
						// every queued mail, so a mail whose GetItem or Enqueue fails is reported
						// and not asked for again by later polls.
						EWSFileHandler.WriteSubscriptionInfo(InfoOf(subscriber), subscriber.emailAddress);
					}
					catch (Exception e)
					{
						// An exception for one subscriber is reported and the loop goes on with
						// the next.
						Report("Poll", e);
					}
				}

				foreach (EWSQueuedEvent queuedEvent in queue)
				{
					try
					{
						// Each mail is tried on its own; one failure does not stop the rest.
						Enqueue(queuedEvent);
					}
					catch (Exception e)
					{
						Report("Poll", e);
					}
				}
			}
		}

		private void Enqueue(EWSQueuedEvent queuedEvent)
		{
			// An event whose Item is not an ItemIdType throws here, which Poll catches and
			// reports.
			ItemIdType itemId = (ItemIdType)queuedEvent.nEvent.Item;
			ResponseMessageType response = binding.GetItem(new GetItemType
			{
				ItemShape = new ItemResponseShapeType { BaseShape = DefaultShapeNamesType.AllProperties },
				ItemIds = new BaseItemIdType[] { itemId }
			}).ResponseMessages.Items[0];
			// A mail GetItem cannot return is logged and dropped.
			if (response.ResponseClass != ResponseClassType.Success)
			{
				log.Warn("GetItem " + itemId.Id + ": " + response.MessageText);
				return;
			}

			MessageType item = (MessageType)((ItemInfoResponseMessageType)response).Items.Items[0];
			EWSSubscriber subscriber = subscribers[queuedEvent.subscriberIndex];
			EWSEmail email = new EWSEmail(ref item, ref subscriber, ref config);
			// The last argument joins runCommand and the item id: run command "open:" with id
			// "abc" gives "open:abc".
			EvrenixRestClient.EnqueueEmail(email.senderAddress, email.recipientAddress, email.itemSubject, email.runCommand + itemId.Id);
		}

		/// <summary>
		/// Snapshot of the address, subscription id and watermark that the file handler saves.
		/// </summary>
		private static SubscriptionInfo InfoOf(EWSSubscriber subscriber)
		{
			return new SubscriptionInfo(subscriber.emailAddress, subscriber.subscriptionId, subscriber.watermark);
		}

		/// <summary>
		/// Every failure goes both to log4net and to the event log.
		/// </summary>
		private static void Report(string method, Exception e)
		{
			log.Error(e.ToString());
			EventMessageHandler.CreateExceptionEvent(method, e);
		}

		private static log4net.ILog log = log4net.LogManager.GetLogger(typeof(ZaldatecExchangeService));
	}
}
