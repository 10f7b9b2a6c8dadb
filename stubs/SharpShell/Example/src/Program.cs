// Example for the SharpShell stand-in: does Explorer's part for the folder context menu.
// Usage: SharpShell.Example.exe FOLDER... [--click ITEM]
// It selects the folders, asks CanShowMenu, prints the menu it builds and clicks the named item.
using System;
using System.Linq;
using System.Windows.Forms;
using ShellExtension.ContextMenu;

namespace SharpShell.Example
{
    static class Program
    {
        static int Main(string[] args)
        {
            var click = Array.IndexOf(args, "--click");
            var folders = click < 0 ? args : args.Take(click).ToArray();
            if (folders.Length == 0)
            {
                Console.WriteLine("usage: SharpShell.Example.exe FOLDER... [--click ITEM]");
                return 1;
            }

            var server = new FolderContextMenu();
            server.Initialize(folders);
            var menu = server.QueryContextMenu();
            if (menu == null)
            {
                Console.WriteLine("no menu");
                return 0;
            }
            foreach (ToolStripItem item in menu.Items)
            {
                Console.WriteLine(item is ToolStripSeparator ? "----" : item.Name + ": " + item.Text);
            }
            if (click >= 0 && click + 1 < args.Length)
            {
                var item = menu.Items.Cast<ToolStripItem>().FirstOrDefault(i => i.Name == args[click + 1]);
                if (item == null)
                {
                    Console.WriteLine("no item " + args[click + 1]);
                    return 2;
                }
                item.PerformClick();
                Console.WriteLine("clicked " + item.Name);
            }
            return 0;
        }
    }
}
