/*
 * Keys whose names label entries in an EventLogMessage.
 */
namespace Zaldatec.ErrorHandling
{
	public enum InformationKey { CustomerKey, ExceptionType, Method, StackTrace }
}
