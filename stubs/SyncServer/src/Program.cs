// Stand-in for the product's sync server: command line. Not product code.
//   SoldeLor.SyncServer.exe [port=8481] [root=DIR] [store=FILE]
// root holds one folder per workspace (default ~/.soldelor-syncserver); store is the controller
// stand-in's store whose issued tokens are accepted (default $SOLDELOR_CONTROLLER_STORE, else
// ~/.soldelor-controller/store.json).
using System;
using System.IO;
using System.Linq;
using System.Threading;

namespace SoldeLor.Stubs.SyncServer
{
    public static class Program
    {
        public static void Main(string[] args)
        {
            string Arg(string name, string fallback) =>
                args.Where(a => a.StartsWith(name + "=")).Select(a => a.Substring(name.Length + 1)).LastOrDefault() ?? fallback;

            string home = Environment.GetFolderPath(Environment.SpecialFolder.UserProfile);
            int port = int.Parse(Arg("port", "8481"));
            string root = Arg("root", Path.Combine(home, ".soldelor-syncserver"));
            string store = Arg("store", Environment.GetEnvironmentVariable("SOLDELOR_CONTROLLER_STORE")
                ?? Path.Combine(home, ".soldelor-controller", "store.json"));

            var host = new SyncServerHost(root, store);
            host.Start(port);
            var quit = new ManualResetEvent(false);
            Console.CancelKeyPress += (s, e) => { e.Cancel = true; quit.Set(); };
            quit.WaitOne();
            host.Stop();
        }
    }
}
