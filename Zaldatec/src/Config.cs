/*
 * Holds the settings for polling Exchange Web Services and for the e-mail service account as
 * public fields that XmlSerializer reads and writes. XmlSerializer runs the constructor first, so
 * any field missing from a loaded file keeps the value set there.
 */
namespace Zaldatec
{
    public class Config
    {
        //EWS
        public string ServiceUrl;
        public string ExchangeVersion;
        public int PollingFrequency;
        public string DefaultIqAddress;

        public string DefaultRunCommand;
        public bool DefaultSentMailCopy;
        public bool DefaultCopyToAddress;
        public string DefaultCopyAddress;
        public string DefaultSubject;
        public bool ValidateTo;
        public bool ValidateCCandBCC;
        public bool ForceConfigurationAddress;

        //TAX
        public string EmailServiceUrl;
        public string CustomerKey;
        public string UserName;
        public string PassWord;
        /// <summary>
        /// Construct, with default values
        /// </summary>
        public Config() {            
            // All three recipient checks start on, and the service credentials start as empty
            // strings rather than null.
            ValidateTo = true;
            ValidateCCandBCC = true;
            ForceConfigurationAddress = true;
            EmailServiceUrl = "https://api.contactcentre.example/ContactCentre5";
            UserName = "";
            PassWord = "";
            CustomerKey = "";
        }
    }
}
