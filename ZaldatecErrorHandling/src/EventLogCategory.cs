/*
 * Names the category numbers written with event log entries; its 43 members cover every value from
 * 0 to 42 and are listed alphabetically rather than by number.
 */
namespace Zaldatec.ErrorHandling
{
	public enum		EventLogCategory
	{
		Aculab			= 27,
		Authentication	= 17,
		Cache			= 4,
		Call			= 39,
		CallDatabase	= 32,
		CallLog			= 41,
		Catalog			= 25,
		Configuration	= 36,
		CustomerConfiguration = 22,
		EMail			= 16,
		Execute			= 37,
		History			= 9,
		HybridClient	= 26,
		Leg				= 28,
		Load			= 38,
		Logon			= 18,
		LogonLogoff		= 19,
		MainService		= 40,
		MatchingAlgorithm = 2,
		Menu			= 10,
		Message			= 29,
		MessageDatabase	= 30,
		MIR				= 1,
		Miscellaneous	= 35,
		Monitor			= 34,
		Net				= 6,
		/// <summary>
		/// Zero is what the WriteToEventLog overloads without a category write.
		/// </summary>
		None			= 0,
		Player			= 31,
		Queue			= 7,
		Recorder		= 11,
		RemotingService	= 3,
		ScreenPopup		= 24,
		Search			= 42,
		Service			= 13,
		ServiceConfiguration	= 23,
		SMS				= 15,
		Statistics		= 33,
		Ticker			= 14,
		Time			= 8,
		UserConfiguration = 20,
		UserGroupConfiguration = 21,
		Variables		= 12,
		WebService		= 5,
	}
}
