/*
 * Implements the setup contract: DoWork returns without effect, and Logon throws
 * NotImplementedException on every call.
 */
using System;
using System.Security.Principal;
using Logging;
using Service.datacontracts;
using Service.Logging.NLog;

namespace Service.windows.Wcf
{
	public class SetupContract : datacontracts.ISetupContract
	{
		
		public void DoWork()
		{
		}

		public bool Logon(string username, string pass)
		{
			throw new NotImplementedException();
		}
	}
}
