/*
 * Ends the whole process at once with exit code zero.
 */
using System;

namespace Service.installer.Actions
{
    static class QuitAction
    {
        internal static void Quit()
        {
            Environment.Exit(0);
        }
    }
}
