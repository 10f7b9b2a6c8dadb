/*
 * Entry point that creates the Application and passes it the command-line arguments.
 */
using System;


namespace BelnoZo
{
    class Program
    {
        private static Application App;

        [STAThread]
        private static void Main(string[] args)
        {
            App = new Application();

            App.Startup(args);
        }
    }
}
