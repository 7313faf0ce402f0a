/*
 * Registers a DLL as an event source's category message file, storing its path and a category
 * count in the registry. The count comes from finding a fixed byte marker in the DLL and then
 * walking the length-prefixed records after it until a zero length byte.
 */
using Microsoft.Win32;
using System.IO;

namespace	Zaldatec.ErrorHandling
{
	public class			CategoryMessageFile
	{
		//=====================================================
		private static int	GetCategoryCount(FileInfo fiFullPathToDll)
		{
			// Count always has to be at least 1 as it contains the default information
			int		categoryCount = 1;

			using (BinaryReader reader = new BinaryReader(File.Open(fiFullPathToDll.FullName, FileMode.Open, FileAccess.Read)))
			{
				reader.BaseStream.Position = 0;
				byte[]	compareText = new byte[] { 20, 0, 1, 0, 78, 0, 111, 0, 110, 0, 101, 0, 13, 0, 10, 0, 0, 0, 0, 0 };	// " 1 None "
				int		indexCompareText = 0;
				byte[]	readByte = new byte[1];

				// Reads one byte at a time; the index counts the marker bytes matched so far, and
				// the loop stops once all 20 match.
				while (reader.Read(readByte, 0, readByte.Length) > 0)
				{
					if (readByte[0] == compareText[indexCompareText])
					{
						if (indexCompareText == 19) break;

						if (indexCompareText < compareText.Length - 1) indexCompareText++;
					}
					else indexCompareText = (readByte[0] == compareText[0]) ? 1 : 0;	// a mismatch may start the marker
				}

				int readLength = reader.ReadByte();

				bool loop = true;

				// Example: length bytes 8, 6, 0 run two passes and leave the count at 3, which the
				// decrement brings to 2; a first length of 0 steps back one byte, rereads the 0
				// and gives 1.
				while (loop)
				{
					categoryCount++;

					reader.BaseStream.Position += readLength - 1;		// -1 as the information is already read

					readLength = reader.ReadByte();
					if (readLength == 0) loop = false;
				}

				categoryCount--;		// One of the categories was read twice, deduct this again
			}

			return categoryCount;
		}

		//=====================================================
		public static void	Register(string sourceName, FileInfo fiFullPathToDll)
		{
			Register("Flex", sourceName, fiFullPathToDll, GetCategoryCount(fiFullPathToDll));
		}

		//=====================================================
		public static void	Register(string logFile, string sourceName, FileInfo fiFullPathToDll, int categoryCount)
		{
			// CreateSubKey also opens an existing key, so registering again overwrites both
			// values.
			using (RegistryKey Key = Registry.LocalMachine.CreateSubKey("SYSTEM\\CurrentControlSet\\Services\\Eventlog\\" + logFile + "\\" + sourceName))
			{
				Key.SetValue("CategoryCount", categoryCount);
				Key.SetValue("CategoryMessageFile", fiFullPathToDll.FullName);
			}
		}
	}
}
