/*
 * Implements the logging contract with one DoWork operation whose body is empty.
 */
using System.Security.Cryptography;
using Service.datacontracts;
using Service.installer;

namespace Service.windows.Wcf
{
	public class LoggingContract : ILoggingContract
	{
		public void DoWork()
		{
		}
	}
}
