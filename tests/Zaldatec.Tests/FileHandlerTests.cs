/*
 * Exercises EWSFileHandler's XML storage in the application base. FileConfig.xml has to exist
 * before file paths resolve, and Config.xml has to be created and written before LoadConfig
 * returns anything. Mailbox, public folder and subscription records must read back as written,
 * with initial subscription writes kept and later plain writes replacing them.
 */
using System;
using System.IO;
using Xunit;
using Zaldatec.SOAPService;

namespace Zaldatec.Tests
{
	public class FileHandlerTests
	{
		// Here, as under mono-service, the application base has no trailing separator.
		static readonly string Base = AppDomain.CurrentDomain.SetupInformation.ApplicationBase;

		[Fact]
		public void ConfigFilesAreCreatedWithDefaultsThenLoaded()
		{
			// With both files removed, the handler has no paths to load, so LoadFileConfig reports
			// false.
			File.Delete(Path.Combine(Base, "FileConfig.xml"));
			File.Delete(Path.Combine(Base, "Config.xml"));
			Assert.False(EWSFileHandler.LoadFileConfig());

			Assert.True(EWSFileHandler.CreateFileConfig());
			Assert.True(EWSFileHandler.LoadFileConfig());
			// Path.Combine adds the separator the application base lacks, so these expectations
			// hold only if the handler joins the base and file name with a separator too.
			Assert.Equal(Path.Combine(Base, "mailboxes.xml"), EWSFileHandler.GetFilePath(EWSSaveType.Mailbox));
			Assert.Equal(Path.Combine(Base, "Subscriptions"), EWSFileHandler.GetFilePath(EWSSaveType.SubscriptionInfo));
			// Config.xml has not been written yet, so there is nothing to load and null comes
			// back.
			Assert.Null(EWSFileHandler.LoadConfig());

			Config config = EWSFileHandler.CreateConfig();
			Assert.Equal(60, config.PollingFrequency);
			config.PollingFrequency = 5;
			config.ValidateTo = false;
			EWSFileHandler.WriteConfig(config);
			// CreateConfig returns fresh defaults each time and ignores what WriteConfig stored,
			// so it still gives 60 rather than 5.
			Assert.Equal(60, EWSFileHandler.CreateConfig().PollingFrequency);

			Config loaded = EWSFileHandler.LoadConfig();
			Assert.Equal(5, loaded.PollingFrequency);
			Assert.False(loaded.ValidateTo);
			// Fields the test never set come back with their default values.
			Assert.True(loaded.ForceConfigurationAddress);
			Assert.Equal("Exchange Server 2007 SP1", loaded.ExchangeVersion);
		}

		[Fact]
		public void FoldersAndSubscriptionInfoAreWrittenAndReadBack()
		{
			EWSFileHandler.CreateFileConfig();
			// Of the seven constructor arguments, only the address, the copy address and the
			// default-configuration flag are checked after reading back.
			EWSFileHandler.WriteToFile(new Mailbox[] { new Mailbox("desk@example.com", "iq1", "open:", true, true, "copy@example.com", true) }, EWSSaveType.Mailbox);
			EWSFileHandler.WriteToFile(new PublicFolder[] { new PublicFolder("pf@example.com", "iq2", "pf:", false, "Sales\\Orders") }, EWSSaveType.PublicFolder);

			// ReadFromFile returns untyped items, so each is cast to the type matching the save
			// type.
			Mailbox mailbox = (Mailbox)EWSFileHandler.ReadFromFile(EWSSaveType.Mailbox)[0];
			Assert.Equal("desk@example.com copy@example.com True", mailbox.emailAddress + " " + mailbox.copyToAddress + " " + mailbox.useDefaultConfiguration);
			Assert.Equal("Sales\\Orders", ((PublicFolder)EWSFileHandler.ReadFromFile(EWSSaveType.PublicFolder)[0]).folderPath);

			Assert.True(EWSFileHandler.CreateSubscriptionFolder());
			// Clearing any file left by an earlier run makes the next call truly the first write.
			EWSFileHandler.DeleteSubscriptionInfo("desk@example.com");
			EWSFileHandler.WriteInitialSubscriptionInfo(new SubscriptionInfo("desk@example.com", "s1", "w1"), "desk@example.com");
			EWSFileHandler.WriteInitialSubscriptionInfo(new SubscriptionInfo("desk@example.com", "s2", "w2"), "desk@example.com");
			// The second initial write leaves the existing record alone, so the first watermark
			// survives.
			Assert.Equal("w1", EWSFileHandler.ReadSubscriptionInfo("desk@example.com").watermark);

			// A plain write replaces the stored record, unlike the initial write above.
			EWSFileHandler.WriteSubscriptionInfo(new SubscriptionInfo("desk@example.com", "s3", "w3"), "desk@example.com");
			Assert.Equal("s3", EWSFileHandler.ReadSubscriptionInfo("desk@example.com").subscriptionId);

			EWSFileHandler.DeleteSubscriptionInfo("desk@example.com");
			Assert.Null(EWSFileHandler.ReadSubscriptionInfo("desk@example.com"));
		}
	}
}
