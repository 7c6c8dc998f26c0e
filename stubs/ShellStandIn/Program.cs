// Stand-in for the Windows shell, which is not here: it plays the shell's part for FileMenu and no
// more. Its arguments are the selected paths. It offers FileMenuExtension the selection only where
// one of the extension's COMServerAssociation attributes covers each path, and shows the menu that
// it gets back in a small window: at once, and again on a right click.
using System;
using System.Drawing;
using System.IO;
using System.Linq;
using System.Windows.Forms;
using FileMenu;
using SharpShell.Attributes;

namespace ShellStandIn
{
    static class Program
    {
        [STAThread]
        static void Main(string[] paths)
        {
            var associations = typeof(FileMenuExtension)
                .GetCustomAttributes(typeof(COMServerAssociationAttribute), false)
                .Cast<COMServerAssociationAttribute>()
                .Select(attribute => attribute.AssociationType)
                .ToList();
            bool offered = paths.Length > 0 && paths.All(path =>
                (Directory.Exists(path) && associations.Contains(AssociationType.Directory)) ||
                (File.Exists(path) && associations.Contains(AssociationType.AllFiles)));

            var window = new Form { Text = string.Join("; ", paths), ClientSize = new Size(480, 320) };
            ContextMenuStrip menu = offered ? new FileMenuExtension().GetMenu(paths) : null;
            if (menu != null)
            {
                // The extension's own strip has been disposed by its CanShowMenu, so its items
                // move to a strip of the shell's; their Click handlers stay the extension's.
                var shown = new ContextMenuStrip();
                shown.Items.AddRange(menu.Items.Cast<ToolStripItem>().ToArray());
                window.ContextMenuStrip = shown;
                window.Shown += (sender, e) => shown.Show(window, new Point(20, 20));
            }
            Application.Run(window);
        }
    }
}
