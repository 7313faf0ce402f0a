/*
 * Keeps the service's state as UTF-8 XML files through XmlSerializer: the file-location settings,
 * the global Config, the mailbox and public-folder lists, and one subscription file per monitored
 * mailbox. Every method shares four static path fields, and LoadFileConfig or CreateFileConfig
 * must run first to fill them. GetFilePath maps each EWSSaveType to a location, and GetObjectType
 * maps it to the array type used when reading lists back. Most methods log exceptions and swallow
 * them, so a failure shows up as false, null, an empty array or an unchanged file rather than as
 * an error.
 */
namespace Zaldatec
{
    using System;
    using System.Linq;
    using System.Text;
    using System.IO;
    using System.Xml.Serialization;
    using Zaldatec.SOAPService;
    using Zaldatec.ErrorHandling;

    public static class EWSFileHandler
    {
        /// <summary>
        /// The four paths are set together and are null until a file config is loaded or created.
        /// mailboxesPath and publicFolderPath are full file paths.
        /// </summary>
        private static string mailboxesPath;
        private static string publicFolderPath;
        /// <summary>
        /// This is a directory, not a file, and it holds one XML file per mailbox.
        /// </summary>
        private static string subscriptionPath;
        /// <summary>
        /// This is the global Config file, returned by GetFilePath for GlobalConfig.
        /// </summary>
        private static string configPath;
        /// <summary>
        /// Writes the subscription info for a mailbox to a subscription file, unless that file already exists
        /// </summary>
        /// <param name="data">Data to write</param>
        /// <param name="emailAddress">Monitored mailbox</param>
        public static void WriteInitialSubscriptionInfo(object data, string emailAddress)
        {
            try
            {
                // A file that is already present is kept, so subscription state saved for this
                // mailbox earlier is not replaced by initial data.
                if (!File.Exists(subscriptionPath + "\\" + emailAddress + ".xml"))
                {
                    WriteSubscriptionInfo(data, emailAddress);
                }
            }
            catch (Exception e)
            {
                log.Error(e.ToString());
            }
        }


        /// <summary>
        /// Writes the subscription info for a mailbox to a subscription file
        /// </summary>
        /// <param name="data">Data to write</param>
        /// <param name="emailAddress">Monitored mailbox</param>
        public static void WriteSubscriptionInfo(object data, string emailAddress)
        {
            try
            {
                // The serializer is built from the runtime type of data, so ReadSubscriptionInfo
                // reads the file back only when data is a SubscriptionInfo.
                XmlSerializer xser = new XmlSerializer(data.GetType());
                // Overwrites any existing file (append is false); the writer is closed even if
                // Serialize throws.
                using (TextWriter wrFile = new StreamWriter(subscriptionPath + "\\" + emailAddress + ".xml", false, System.Text.Encoding.UTF8))
                    xser.Serialize(wrFile, data);
            }
            catch (Exception e)
            {
                // The failure is only logged, and the caller gets no signal that nothing was
                // written.
                log.Error(e.ToString());
            }
        }

        /// <summary>
        /// Deletes the subscription file for a mailbox
        /// </summary>
        /// <param name="emailAddress">Mailbox to delete subscription for</param>
        public static void DeleteSubscriptionInfo(string emailAddress)
        {

            try
            {
                // For subscriptionPath C:\app\Subscriptions and mailbox name box, the path is
                // C:\app\Subscriptions\box.xml.
                string path = subscriptionPath + "\\" + emailAddress + ".xml";
                // Deleting a mailbox that has no file does nothing.
                if (System.IO.File.Exists(path))
                {
                    System.IO.File.Delete(path);
                }
            }
            catch (Exception e)
            {
                log.Error(e.ToString());
            }
        }

        public static void WriteConfig(Object data)
        {
            try
            {
                XmlSerializer xser = new XmlSerializer(data.GetType());
                // This writes to configPath, the same file LoadConfig reads. A null configPath
                // makes the StreamWriter constructor throw, and that is logged here.
                using (TextWriter wrFile = new StreamWriter(configPath, false, System.Text.Encoding.UTF8))
                    xser.Serialize(wrFile, data);
            }
            catch (Exception e)
            {
                log.Error(e.ToString());
            }
        }

        public static Config LoadConfig()
        {
            Zaldatec.Config config = null;
            string path = GetFilePath(EWSSaveType.GlobalConfig);
            // A missing file and one that cannot be parsed both give null. CreateConfig is the
            // method that writes a default file.
            if (File.Exists(path))
            {
                XmlSerializer xser = new XmlSerializer(typeof(Zaldatec.Config));

                // The reader is opened outside the try, so an error while opening reaches the
                // caller instead of being logged.
                TextReader rdFile = new StreamReader(path, System.Text.Encoding.UTF8);
                try
                {
                    config = (Zaldatec.Config)xser.Deserialize(rdFile);
                }
                catch (Exception e)
                {
                    log.Error(e.ToString());
                    return null;
                }
                finally
                {
                    // This also runs after the catch returns, so the reader is closed on every
                    // path through the try.
                    rdFile.Close();
                }
            }
            return config;
        }
        /// <summary>
        /// Reads subscription info from file
        /// </summary>
        /// <param name="emailAddress">Email address to get the subscription file for</param>
        /// <returns>SubscriptionInfo object</returns>
        public static SubscriptionInfo ReadSubscriptionInfo(string emailAddress)
        {
            SubscriptionInfo obj = null;
            string filePath = subscriptionPath + "\\" + emailAddress + ".xml";

            if (!File.Exists(filePath))
            {
                // This only logs. A missing file returns null, the same as a failed parse.
                log.Info(filePath + " not found. If this is a new subscription a file will be created.");
            }
            if (File.Exists(filePath))
            {
                XmlSerializer serializer = new XmlSerializer(typeof(SubscriptionInfo));

                TextReader reader = new StreamReader(filePath, System.Text.Encoding.UTF8);
                try
                {
                    obj = (SubscriptionInfo)serializer.Deserialize(reader);
                }
                catch (Exception e)
                {
                    log.Error(e.ToString());
                    return null;
                }
                finally
                {
                    reader.Close();
                }
            }
            return obj;

        }

        /// <summary>
        /// Writes a list of Mailbox or PublicFolder objects to file.
        /// </summary>
        /// <param name="saveType">A flag indicating whether to save a list of Mailboxes or a list of PublicFolders</param>
        public static void WriteToFile(Object[] data, EWSSaveType saveType)
        {
            try
            {
                // The serializer type comes from the runtime array, for example Mailbox[].
                // ReadFromFile reads it back with the type from GetObjectType, so the two must
                // agree for the same saveType.
                XmlSerializer xser = new XmlSerializer(data.GetType());
                using (TextWriter wrFile = new StreamWriter(GetFilePath(saveType), false, System.Text.Encoding.UTF8))
                    xser.Serialize(wrFile, data);
            }
            catch (Exception e)
            {
                log.Error(e.ToString());
            }
        }

        /// <summary>
        /// Gets the path to the desired file
        /// </summary>
        /// <param name="saveType">A pointer on the type of file</param>
        public static string GetFilePath(EWSSaveType saveType)
        {
            try
            {
                string filePath;
                // Mailbox, PublicFolder, SubscriptionInfo and GlobalConfig return their stored
                // field as it is, which is null before a file config is loaded.
                switch (saveType)
                {
                    case EWSSaveType.Mailbox:
                        filePath = mailboxesPath;
                        break;
                    case EWSSaveType.PublicFolder:
                        filePath = publicFolderPath;
                        break;
                    case EWSSaveType.SubscriptionInfo:
                        filePath = subscriptionPath;
                        break;
                    case EWSSaveType.FileConfig:
                        // The file is looked for first relative to the working directory, then
                        // under the application base. If neither exists, a warning is logged and
                        // the application-base path is still returned, so CreateFileConfig can
                        // write there.
                        filePath = "FileConfig.xml";
                        if (!File.Exists(filePath))
                        {
                            string startupPath = AppDomain.CurrentDomain.SetupInformation.ApplicationBase;
                            filePath = Path.Combine(startupPath, filePath);
                            if (!File.Exists(filePath))
                            {
                                log.Warn("FileConfig.xml could not be found");
                            }

                        }
                        break;
                    case EWSSaveType.GlobalConfig:
                        filePath = configPath;
                        break;
                    case EWSSaveType.Log:
                        // This uses the same two-place lookup as FileConfig.
                        filePath = "Log.xml";
                        if (!File.Exists(filePath))
                        {
                            string startupPath = AppDomain.CurrentDomain.SetupInformation.ApplicationBase;
                            filePath = Path.Combine(startupPath, filePath);
                            if (!File.Exists(filePath))
                            {
                                log.Warn("Log.xml could not be found");
                            }

                        }
                        break;
                    default:
                        // Any other value gives null. The callers pass it to File.Exists, which
                        // treats null as not found.
                        filePath = null;
                        break;
                }
                return filePath;
            }
            catch (Exception e)
            {
                log.Error(e.ToString());
                return null;
            }
        }
        /// <summary>
        /// Gets the type of EWSSaveType based on the parameter passed in
        /// </summary>
        /// <param name="saveType">The saveType to get a type for</param>
        /// <returns>The C# type of the save type as stated</returns>
        private static Type GetObjectType(EWSSaveType saveType)
        {
            try
            {
                Type type;
                // Each list type maps to the array type that WriteToFile serializes. GlobalConfig
                // and Log fall to the default and get null.
                switch (saveType)
                {
                    case EWSSaveType.Mailbox:
                        type = typeof(Mailbox[]);
                        break;
                    case EWSSaveType.PublicFolder:
                        type = typeof(PublicFolder[]);
                        break;
                    case EWSSaveType.SubscriptionInfo:
                        type = typeof(SubscriptionInfo[]);
                        break;
                    case EWSSaveType.FileConfig:
                        type = typeof(FileConfig[]);
                        break;

                    default:
                        // A null type makes the XmlSerializer constructor in ReadFromFile throw,
                        // and its outer catch turns that into a null result.
                        type = null;
                        break;
                }
                return type;
            }
            catch (Exception e)
            {
                log.Error(e.ToString());
                return null;
            }
        }

        /// <summary>
        /// Reads a list of Mailbox or PublicFolder objects from file.
        /// </summary>
        /// <param name="saveType">A flag indicating whether to load a list of Mailboxes or a list of PublicFolders</param>
        public static Object[] ReadFromFile(EWSSaveType saveType)
        {
            try
            {
                // This starts as an empty array, so a missing file or a failed parse returns zero
                // items. Null comes only from the outer catch.
                Object[] obj = new Object[0];
                string filePath = GetFilePath(saveType);

                if (!File.Exists(filePath))
                {
                    log.Warn("Could not find: " + filePath);
                }
                if (File.Exists(filePath))
                {
                    XmlSerializer serializer = new XmlSerializer(GetObjectType(saveType));

                    TextReader reader = new StreamReader(filePath, System.Text.Encoding.UTF8);
                    try
                    {
                        // The array that is read back, such as Mailbox[], converts to Object[]
                        // through array covariance, and callers cast the elements to the concrete
                        // type.
                        obj = (Object[])serializer.Deserialize(reader);
                    }
                    catch (Exception e)
                    {
                        // Unlike LoadConfig, a parse error is only logged here and the empty array
                        // is returned.
                        log.Error(e.ToString());
                    }
                    finally
                    {
                        reader.Close();
                    }

                }
                return obj;
            }
            catch (Exception e)
            {
                log.Error(e.ToString());
                return null;
            }
        }

        /// <summary>
        /// Loads XML configuration file and gets mailbox and publicfolder paths.
        /// </summary>
        public static bool LoadFileConfig()
        {

            FileConfig config;
            string path = GetFilePath(EWSSaveType.FileConfig);
            // The path may be relative to the working directory, depending on how GetFilePath
            // resolved it.
            if (File.Exists(path))
            {


                XmlSerializer xser = new XmlSerializer(typeof(FileConfig));

                TextReader rdFile = new StreamReader(path, System.Text.Encoding.UTF8);
                try
                {
                    config = (FileConfig)xser.Deserialize(rdFile);
                    // All four paths are replaced only after a successful parse. On any failure
                    // the fields keep whatever they held before.
                    mailboxesPath = config.MailboxesPath;
                    publicFolderPath = config.PublicFolderPath;
                    subscriptionPath = config.SubscriptionPath;
                    configPath = config.ConfigPath;
                    return true;
                }
                catch (Exception e)
                {
                    log.Error(e.ToString());
                    return false;
                }
                finally
                {
                    // The reader is closed after either return above.
                    rdFile.Close();
                }
            }
            log.Warn("Could not find FileConfig.xml");
            return false;
        }

        /// <summary>
        /// Creates XML configuration file for defining mailbox and publicfolder paths.
        /// </summary>
        public static bool CreateFileConfig()
        {
            try
            {
                // The location is resolved before building defaults, so an existing FileConfig.xml
                // in either lookup place is found and not overwritten.
                string filePath = GetFilePath(EWSSaveType.FileConfig);
                FileConfig config = new FileConfig();
                // Every default sits under the application base: mailboxes.xml, publicfolders.xml,
                // Config.xml and a Subscriptions directory.
                config.MailboxesPath = Path.Combine(AppDomain.CurrentDomain.SetupInformation.ApplicationBase, "mailboxes.xml");
                config.PublicFolderPath = Path.Combine(AppDomain.CurrentDomain.SetupInformation.ApplicationBase, "publicfolders.xml");
                config.ConfigPath = Path.Combine(AppDomain.CurrentDomain.SetupInformation.ApplicationBase, "Config.xml");
                config.SubscriptionPath = Path.Combine(AppDomain.CurrentDomain.SetupInformation.ApplicationBase, "Subscriptions");
                if (!File.Exists(filePath))
                {
                    try
                    {
                        XmlSerializer xser = new XmlSerializer(config.GetType());
                        using (TextWriter wrFile = new StreamWriter(filePath, false, System.Text.Encoding.UTF8))
                            xser.Serialize(wrFile, config);

                    }
                    catch (Exception e)
                    {
                        log.Error("Couldn't save FileConfig.xml:" + e.ToString());
                        return false;
                    }
                }
                // These defaults are assigned even when an existing file was left alone, because
                // that file's contents are not read here. LoadFileConfig is what applies a saved
                // file.
                mailboxesPath = config.MailboxesPath;
                publicFolderPath = config.PublicFolderPath;
                subscriptionPath = config.SubscriptionPath;
                configPath = config.ConfigPath;
                return true;
            }
            catch (Exception e)
            {
                log.Error(e.ToString());
                return false;
            }
        }

        public static Config CreateConfig()
        {
            // This returns configPath, so a file config must be loaded or created first. Otherwise
            // the path is null and the write below fails and is logged.
            string filePath = GetFilePath(EWSSaveType.GlobalConfig);
            Zaldatec.Config config = new Config();
            config.ServiceUrl = @"https://<server>/EWS/Exchange.asmx";
            config.ExchangeVersion = @"Exchange Server 2007 SP1";
            // These are set on top of what the Config constructor fills in.
            config.PollingFrequency = 60;
            config.DefaultSubject = "Event notification";
            // The file is written only when it does not exist. Either way the returned object
            // holds these defaults, not the contents of an existing file, which LoadConfig reads.
            if (!File.Exists(filePath))
            {
                try
                {
                    XmlSerializer xser = new XmlSerializer(config.GetType());
                    using (TextWriter wrFile = new StreamWriter(filePath, false, System.Text.Encoding.UTF8))
                        xser.Serialize(wrFile, config);

                }
                catch (Exception e)
                {
                    log.Error("Couldn't save Config.xml: " + e.ToString());
                    // A failed write still returns the in-memory defaults, so the caller can carry
                    // on.
                    return config;
                }
            }


            return config;
        }

        /// <summary>
        /// Creates directory for storing subscription information templates for mailboxes.
        /// </summary>
        public static bool CreateSubscriptionFolder()
        {
            string filePath = GetFilePath(EWSSaveType.SubscriptionInfo);
            // An existing directory counts as success. False means only that creating it threw,
            // for example when no file config has set the path.
            if (!Directory.Exists(filePath))
            {
                try
                {
                    Directory.CreateDirectory(filePath);
                    return true;
                }
                catch (Exception e)
                {
                    log.Error(e.ToString());
                    return false;
                }
            }
            else
            {

                return true;
            }
        }

        /// <summary>
        /// Every method here logs through this one logger, and most of them report their errors
        /// this way instead of throwing.
        /// </summary>
        private static log4net.ILog log = log4net.LogManager.GetLogger(typeof(EWSFileHandler));
    }
}
