namespace Zaldatec.SOAPService
{
	/// <summary>
	/// The kinds of file EWSFileHandler reads and writes.
	/// </summary>
	public enum EWSSaveType { Mailbox, PublicFolder, SubscriptionInfo, FileConfig, GlobalConfig, Log }
}
