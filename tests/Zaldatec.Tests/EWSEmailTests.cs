/*
 * Tests how EWSEmail chooses the recipient of a mail and whether it takes its settings from the
 * subscriber or from the Config defaults. Recipient builds one fixed mail with subject Order for a
 * mailbox subscriber, runs the constructor with the given flags and recipient lists, and returns
 * the chosen recipient as "name <address>".
 */
using Xunit;
using Zaldatec.ews;

namespace Zaldatec.Tests
{
	public class EWSEmailTests
	{
		/// <summary>
		/// Each address gets the name "Name of " plus itself. A result with that name came from the
		/// mail's lists, while one named by its own address is the subscriber's configured address.
		/// </summary>
		static EmailAddressType Address(string address)
		{
			return new EmailAddressType { Name = "Name of " + address, EmailAddress = address };
		}

		/// <summary>
		/// The three flags set ValidateTo, ValidateCCandBCC and ForceConfigurationAddress. Every
		/// case also checks that sender and subject pass through unchanged.
		/// </summary>
		static string Recipient(bool validateTo, bool validateCCandBCC, bool force, EmailAddressType[] to, EmailAddressType[] cc, EmailAddressType[] bcc)
		{
			MessageType item = new MessageType { Sender = new SingleRecipientType { Item = Address("ann@example.com") }, Subject = "Order",
				ToRecipients = to, CcRecipients = cc, BccRecipients = bcc };
			EWSSubscriber sub = new EWSSubscriber(new Mailbox("Desk@example.com", "iq", "open:", false));
			Config config = new Config { ValidateTo = validateTo, ValidateCCandBCC = validateCCandBCC, ForceConfigurationAddress = force };
			EWSEmail email = new EWSEmail(ref item, ref sub, ref config);
			Assert.Equal("ann@example.com Order", email.senderAddress + " " + email.itemSubject);
			return email.recipientName + " <" + email.recipientAddress + ">";
		}

		[Fact]
		public void RecipientIsChosenByTheValidationRules()
		{
			EmailAddressType[] others = { Address("bob@example.com"), Address("cat@example.com") };
			EmailAddressType[] desk = { Address("desk@EXAMPLE.com") };

			// The desk address with an upper-case domain matches the subscriber's address, so
			// addresses are compared ignoring case. It is found in To when To is validated, and in
			// Cc or Bcc when those are.
			Assert.Equal("Name of desk@EXAMPLE.com <desk@EXAMPLE.com>", Recipient(true, false, false, desk, null, null));
			Assert.Equal("Name of desk@EXAMPLE.com <desk@EXAMPLE.com>", Recipient(false, true, false, others, desk, null));
			Assert.Equal("Name of desk@EXAMPLE.com <desk@EXAMPLE.com>", Recipient(false, true, false, others, null, desk));
			// Not found: the configured address is forced, or the first To recipient is taken.
			Assert.Equal("Desk@example.com <Desk@example.com>", Recipient(true, false, true, others, desk, null));
			// Both validations are on, nothing matches in any list, and the configured address is
			// taken rather than the first To recipient.
			Assert.Equal("Desk@example.com <Desk@example.com>", Recipient(true, true, false, others, others, others));
			// Only To is validated and nothing there matches; the desk address in Cc and Bcc is
			// ignored, and the first To recipient is taken.
			Assert.Equal("Name of bob@example.com <bob@example.com>", Recipient(true, false, false, others, desk, desk));
			// No To recipients: none, or an empty list.
			Assert.Equal("Desk@example.com <Desk@example.com>", Recipient(false, false, false, null, null, null));
			Assert.Equal("Desk@example.com <Desk@example.com>", Recipient(false, false, false, new EmailAddressType[0], null, null));
		}

		[Fact]
		public void SettingsComeFromTheSubscriberOrFromConfigDefaults()
		{
			MessageType item = new MessageType { Sender = new SingleRecipientType { Item = Address("ann@example.com") } };
			Config config = new Config { DefaultIqAddress = "defaultIq", DefaultRunCommand = "default:", DefaultCopyToAddress = false,
				DefaultCopyAddress = "defaultCopy@example.com", DefaultSubject = "Default subject" };
			// The subscriber's own copy and subject settings are set after the PublicFolder is
			// built.
			EWSSubscriber sub = new EWSSubscriber(new PublicFolder("pf@example.com", "iq", "open:", true, "Sales"))
				{ sendCopyToAddress = true, copyToAddress = "copy@example.com", eventNotificationSubject = "Own subject" };

			EWSEmail own = new EWSEmail(ref item, ref sub, ref config);
			Assert.Equal("pf@example.com iq open: True True copy@example.com Own subject",
				string.Join(" ", own.toAddress, own.iqAddress, own.runCommand, own.sentMailCopy, own.copyToAddress, own.copyAddress, own.eventNotificationSubject));

			// useDefaultConfiguration switches the iq address, run command, copy flags and subject
			// to the Config defaults, while toAddress stays the subscriber's.
			sub.useDefaultConfiguration = true;
			EWSEmail defaults = new EWSEmail(ref item, ref sub, ref config);
			// copyAddress comes out empty even though DefaultCopyAddress is set; string.Join
			// writes null and "" alike, so this assert does not tell which.
			Assert.Equal("pf@example.com defaultIq default: False False  Default subject",
				string.Join(" ", defaults.toAddress, defaults.iqAddress, defaults.runCommand, defaults.sentMailCopy, defaults.copyToAddress, defaults.copyAddress, defaults.eventNotificationSubject));
		}
	}
}
