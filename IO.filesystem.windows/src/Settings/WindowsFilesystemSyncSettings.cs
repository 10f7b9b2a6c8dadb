/*
 * Fixed sync settings: the sync tool is expected beside the running assembly, and the sync process
 * runs at below normal priority.
 */
using System.IO;
using System.Diagnostics;
using System.Reflection;

namespace IO.filesystem.windows.Settings
{
    using ProcessPriorityClass = System.Diagnostics.ProcessPriorityClass;

    public class WindowsFilesystemSyncSettings : IO.filesystem.Settings.IFilesystemSyncSettings
    {
        public WindowsFilesystemSyncSettings() {}

        public string ProgFilesDir
        {
            get
            {
                // The trailing separator lets UnisonExe append the file name directly; for
                // example, folder C:\App gives C:\App\ followed by the exe name.
                return $"{System.IO.Directory.GetParent(Assembly.GetExecutingAssembly().Location).FullName}{System.IO.Path.DirectorySeparatorChar}";
            }
        }

        public string UnisonExe
        {
            get
            {
                return ProgFilesDir + "unison-2.48.3.exe";
            }
        }

        public ProcessPriorityClass Priority
        {
            get { return ProcessPriorityClass.BelowNormal; }
        }
    }
}
