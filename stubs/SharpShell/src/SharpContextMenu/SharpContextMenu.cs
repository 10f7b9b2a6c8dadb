// Stand-in for SharpShell.SharpContextMenu.SharpContextMenu of the SharpShell library. The real
// class is a COM server that Explorer calls through IShellExtInit and IContextMenu; here those two
// calls are the public methods Initialize and QueryContextMenu, so a program can do Explorer's part.
using System;
using System.Collections.Generic;
using System.Linq;
using System.Windows.Forms;
using SharpShell.Diagnostics;

namespace SharpShell.SharpContextMenu
{
    public abstract class SharpContextMenu
    {
        /// <summary>
        /// The paths of the items Explorer has selected.
        /// </summary>
        protected IEnumerable<string> SelectedItemPaths { get; private set; } = Enumerable.Empty<string>();

        /// <summary>
        /// Whether the menu is shown for the current selection.
        /// </summary>
        protected abstract bool CanShowMenu();

        /// <summary>
        /// The menu to show for the current selection.
        /// </summary>
        protected abstract ContextMenuStrip CreateMenu();

        /// <summary>
        /// Explorer's IShellExtInit.Initialize: hands over the selected items.
        /// </summary>
        public void Initialize(IEnumerable<string> selectedItemPaths)
        {
            SelectedItemPaths = selectedItemPaths.ToList();
        }

        /// <summary>
        /// Explorer's IContextMenu.QueryContextMenu: asks CanShowMenu, then builds the menu; null
        /// when there is none. As in SharpShell, an error in CanShowMenu is logged and means no
        /// menu.
        /// </summary>
        public ContextMenuStrip QueryContextMenu()
        {
            try
            {
                if (!CanShowMenu())
                {
                    return null;
                }
            }
            catch (Exception exception)
            {
                Logging.Error("An exception occured determining whether the context menu should be shown", exception);
                return null;
            }
            return CreateMenu();
        }
    }
}
