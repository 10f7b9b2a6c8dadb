/*
 * Starts and stops the persistent sync runtime. All state is static, so every new SyncContract
 * instance, such as those Runner and WindowsService create, controls the same AppController.
 */
using System.Security.Cryptography;
using Service.datacontracts;
using Service.datacontracts.Data;
using Service.installer;

namespace Service.windows.Wcf
{
	public class SyncContract : ISyncContract
	{
		static Service.Runtime.Business.AppController appController = null;
		static bool isRunning = false;
		static object syncRoot = new object();

		public bool IsPersistantsyncRunning()
		{
			return isRunning;
		}

		public bool StartPersistantSync()
		{

			if (appController == null)
			{
				lock (syncRoot)
				{
					// Checked again under the lock so that concurrent first calls create only one
					// controller.
					if (appController == null)
					{
						appController = new Service.Runtime.Business.AppController();
						// The runtime asks to exit when no account is logged on: persistent sync stops.
						appController.Exit += (o, e) => System.Threading.Tasks.Task.Run(() => StopPersistantSync());
					}
				}
			}

			// The run task is not awaited, so isRunning becomes true as soon as the run is
			// started.
			_ = appController.RunAsync();
			isRunning = true;

			return true;
		}

		public bool StopPersistantSync()
		{
			appController?.Stop();
			isRunning = false;
			return true;
		}
	}
}
