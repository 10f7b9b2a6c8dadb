/*
 * Prints the single-letter commands the interactive installer accepts; the verbose flag only adds
 * an "Available arguments" heading above the divider lines.
 */
using System;

namespace Service.installer.Actions
{
    static class HelpAction
    {
        internal static void Help(bool verbose)
        {
            HelpMe(verbose);
        }

        private static void HelpMe(bool verbose)
        {
            if (verbose)
                Console.WriteLine("\r\nAvailable arguments");

            Console.WriteLine("--------------------");
            Console.WriteLine("i      Install\r\nu      Uninstall\r\nr      Re-install\r\nh|?    help\r\nq      Quit\r\n");
            Console.WriteLine("--------------------\r\n\r\n");
        }
    }
}
