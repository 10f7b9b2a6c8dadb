using System.Security.Cryptography;
using Service.datacontracts;
using Service.datacontracts.Data;
using Service.installer;

namespace Service.windows.Wcf
{
	/// <summary>
	/// State is static so every contract instance, including those created by the hosts' startup
	/// code, shares one controller.
	/// </summary>
	public class SyncContract : ISyncContract
	{
		static runtime.AppController appController = null;
		static bool isRunning = false;
		static object syncRoot = new object();

		public bool IsPersistantsyncRunning()
		{
			return isRunning;
		}

		public bool StartPersistantSync()
		{

			// Double-checked locking makes only one caller create the controller and start its
			// main thread.
			if (appController == null)
			{
				lock (syncRoot)
				{
					if (appController == null)
					{
						appController = new runtime.AppController();
						appController.StartMainThread();
					}
				}
			}

			// Start is called on every request, not only when the controller is first created.
			appController.Start();
			isRunning = true;

			return true;
		}

		/// <summary>
		/// Safe to call before any start; the null check skips Stop when no controller exists.
		/// </summary>
		public bool StopPersistantSync()
		{
			appController?.Stop();
			isRunning = false;
			return true;
		}
	}
}
