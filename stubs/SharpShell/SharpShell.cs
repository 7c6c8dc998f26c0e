// Stand-in for the SharpShell library, which no package registry here serves. It holds only the
// members that FileMenu uses, and one public member, GetMenu, through which the shell stand-in
// (stubs/ShellStandIn) hands in the selected paths and gets back the menu to show.
using System;
using System.Collections.Generic;
using System.Windows.Forms;

namespace SharpShell.Attributes
{
    public enum AssociationType
    {
        Directory,
        AllFiles
    }

    /// <summary>
    /// Says which kind of selected item the shell shows the extension's menu for.
    /// </summary>
    [AttributeUsage(AttributeTargets.Class, AllowMultiple = true)]
    public class COMServerAssociationAttribute : Attribute
    {
        public COMServerAssociationAttribute(AssociationType associationType)
        {
            AssociationType = associationType;
        }

        public AssociationType AssociationType { get; }
    }
}

namespace SharpShell.SharpContextMenu
{
    public abstract class SharpContextMenu
    {
        /// <summary>
        /// The paths the shell handed in with its last request for a menu.
        /// </summary>
        protected IEnumerable<string> SelectedItemPaths { get; private set; }

        /// <summary>
        /// Called by the shell for a selection: returns the menu to show, or null for no menu.
        /// </summary>
        public ContextMenuStrip GetMenu(IEnumerable<string> selectedItemPaths)
        {
            SelectedItemPaths = selectedItemPaths;
            return CanShowMenu() ? CreateMenu() : null;
        }

        protected abstract bool CanShowMenu();

        protected abstract ContextMenuStrip CreateMenu();
    }
}
