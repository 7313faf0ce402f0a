using System.ServiceProcess;

namespace Zaldatec.SOAPService
{
	/// <summary>
	/// The Windows service.
	/// </summary>
	public class ZaldatecExchangeService : ServiceBase
	{
		static void Main()
		{
			ServiceBase.Run(new ZaldatecExchangeService());
		}
	}
}
