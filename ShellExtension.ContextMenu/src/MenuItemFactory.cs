using System.Windows.Forms;
using ShellExtension.ContextMenu.Properties;

namespace ShellExtension.ContextMenu
{
    /// <summary>
    /// The context menu's items with their localized texts. Every access gives a new item, so a
    /// menu can hold two separators and click handlers never pile up on a shared item.
    /// </summary>
    public static class MenuItemFactory
    {
        public static ToolStripMenuItem Invite => Item("Invite");
        public static ToolStripMenuItem Getlink => Item("GetLink");
        public static ToolStripMenuItem Notify => Item("SetNotification");
        public static ToolStripMenuItem Sendfolderlink => Item("SendFolderLink");
        public static ToolStripMenuItem Resolve => Item("Resolve");
        public static ToolStripMenuItem AddIgnore => Item("AddIgnore");
        public static ToolStripMenuItem RemoveIgnore => Item("RemoveIgnore");
        public static ToolStripItem Separator => new ToolStripSeparator();

        static ToolStripMenuItem Item(string pKey)
        {
            var item = new ToolStripMenuItem(LocalizedStrings.getString(pKey));
            item.Name = pKey;
            item.ToolTipText = LocalizedStrings.getString(pKey + "HelpString");
            return item;
        }
    }
}
