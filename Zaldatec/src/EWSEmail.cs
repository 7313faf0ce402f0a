namespace Zaldatec
{
    using System;
    using System.Linq;
    using System.Text;
    using Zaldatec.ews;
    using Zaldatec.ErrorHandling;
    using System.Net.Mail;


    /// <summary>
    /// One notification record built from a message and the subscriber it was received for; fields
    /// stay public so they can be serialized or read directly.
    /// </summary>
    public class EWSEmail
    {
        public bool copyToAddress;
        public bool sentMailCopy;
        public string copyAddress;
        public string iqAddress;
        public string toAddress;
        public string runCommand;
        public string eventNotificationSubject;
        public string senderName;
        public string senderAddress;
        public string recipientName;
        public string recipientAddress;
        public string dateTimeSent;
        public string dateTimeReceived;
        public string itemSubject;
        public string messageBody;

        /// <summary>
        /// Construct an Zaldatec.EWSEmail object from an EWS MessageType and EWSSubscriber object
        /// </summary>
        /// <param name="item">MessageType to convert from</param>
        /// <param name="sub">Subscriber to convert from</param>
        public EWSEmail(ref MessageType item, ref EWSSubscriber sub, ref Config con)
        {
            // The notification always targets the subscriber's mailbox, whichever configuration
            // branch follows.
            toAddress = sub.emailAddress;

            // A subscriber either takes every default from Config or every value from its own
            // settings; the two are never mixed.
            if (sub.useDefaultConfiguration)
            {
                copyToAddress = con.DefaultCopyToAddress;

                // copyAddress is only filled when copying is on, so it stays null otherwise.
                if (copyToAddress)
                {
                    copyAddress = con.DefaultCopyAddress;
                }

                iqAddress = con.DefaultIqAddress;
                runCommand = con.DefaultRunCommand;
                sentMailCopy = con.DefaultSentMailCopy;
                eventNotificationSubject = con.DefaultSubject;
            }
            else
            {
                copyToAddress = sub.sendCopyToAddress;

                if (copyToAddress)
                {
                    copyAddress = sub.copyToAddress;
                }

                iqAddress = sub.iqAddress;
                runCommand = sub.openCommand;
                sentMailCopy = sub.sentMailCopy;
                eventNotificationSubject = sub.eventNotificationSubject;
            }
            // Throws if the message carries no Sender; nothing here catches it, so the failure
            // reaches the caller.
            senderName = item.Sender.Item.Name;
            senderAddress = item.Sender.Item.EmailAddress;

            // Choose which listed recipient matches this subscriber, honouring the validation
            // flags.
            EmailAddressType recipient = ValidateRecipient(con.ValidateTo, con.ValidateCCandBCC, con.ForceConfigurationAddress, ref item, ref sub);
            if(recipient != null)
            {
                recipientName = recipient.Name;
                recipientAddress = recipient.EmailAddress;
            }
            else
            {
                // A null result means nothing matched and no fallback applied, so the subscriber
                // address stands in for both name and address.
                recipientName = sub.emailAddress;
                recipientAddress = sub.emailAddress;
            }
            

            dateTimeSent = item.DateTimeSent.ToString();
            dateTimeReceived = item.DateTimeReceived.ToString();
            itemSubject = item.Subject;
        }

        /// <summary>
        /// Validates that a recipient with the same EmailAddress as sub was part of the email.
        /// </summary>
        /// <param name="validateTo">Flag indicating whether or not ToRecipients should be validated.</param>
        /// <param name="validateCCandBCC">Flag indicating whether or not CCRecipients and BCCRecipients should be validated.</param>
        /// <param name="forceConfiguredAddress">Flag indicating whether or not we should force the use of the configured address</param>
        /// <param name="item"></param>
        /// <param name="sub"></param>
        /// <returns>An EmailAddressType object</returns>
        private static EmailAddressType ValidateRecipient(bool validateTo, bool validateCCandBCC, bool forceConfiguredAddress, ref MessageType item, ref EWSSubscriber sub)
        {
            try
            {
                if (validateTo && item.ToRecipients != null)
                {
                    foreach (EmailAddressType adr in item.ToRecipients)
                    {
                        if (adr.EmailAddress.ToLower().Equals(sub.emailAddress.ToLower()))
                        {
                            log.Debug("To validation enabled and address found among ToRecipients: " + adr.EmailAddress);
                            return adr;
                        }
                    }
                }
                if (validateCCandBCC)
                {
                    if (item.CcRecipients != null)
                    {
                        foreach (EmailAddressType adr in item.CcRecipients)
                        {
                            if (adr.EmailAddress.ToLower().Equals(sub.emailAddress.ToLower()))
                            {
                                log.Debug("CC validation enabled and address found among CCRecipients: " + adr);
                                return adr;
                            }
                        }
                    }

                    if (item.BccRecipients != null)
                    {
                        foreach (EmailAddressType adr in item.BccRecipients)
                        {
                            if (adr.EmailAddress.ToLower().Equals(sub.emailAddress.ToLower()))
                            {
                                log.Debug("BCC validation enabled and address found among BCCRecipients: " + adr);
                                return adr;
                            }
                        }
                    }
                }
                //Sometimes an alias is used to monitor an email, but the alias won't appear in the recipients list. In order to still be able to subscribe to emails send TO an alias we can forceconfigured address, or send FROM an alias we can forceConfgiuredAddress.
                if (forceConfiguredAddress | validateCCandBCC)
                {
                    EmailAddressType adr = new EmailAddressType();
                    adr.EmailAddress = sub.emailAddress;
                    adr.Name = sub.emailAddress;
                    log.Debug("Forced configuration enabled and address not previously found: " + sub.emailAddress);
                    return adr;
                }
                if (item.ToRecipients != null)
                {
                    StringBuilder str = new StringBuilder();
                    foreach (EmailAddressType adr in item.ToRecipients)
                    {
                        str.Append(adr.EmailAddress+" ");
                    }
                    log.Debug("No recipient validation enabled, using first recipient found: " + sub.emailAddress + " Recipients: "+str);
                    // First To recipient, not necessarily the subscriber; an empty To array throws
                    // and the catch returns the subscriber address.
                    return item.ToRecipients[0];
                }
            }
            catch (Exception e)
            {
                log.Error(e.ToString());
                log.Debug("Returning configured email address...");
                EmailAddressType adr = new EmailAddressType();
                adr.EmailAddress = sub.emailAddress;
                adr.Name = sub.emailAddress;
                return adr;
            }

            // Only reached when no flag matched and there are no To recipients.
            return null;
        }

        private static log4net.ILog log = log4net.LogManager.GetLogger(typeof(EWSEmail));
    }
}
