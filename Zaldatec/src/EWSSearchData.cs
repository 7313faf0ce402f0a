using Zaldatec.ews;

namespace Zaldatec
{
	/// <summary>
	/// Result of a folder lookup: the folder id, whether it was found, and a description of the
	/// outcome.
	/// </summary>
	public class EWSSearchData
	{
		public FolderIdType folder;
		public bool foundFolder;
		public string description;

		public EWSSearchData(FolderIdType fit, bool foundFolder, string description)
		{
			folder = fit;
			this.foundFolder = foundFolder;
			this.description = description;
		}
	}
}
