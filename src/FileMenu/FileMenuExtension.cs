using SharpShell.Attributes;
using SharpShell.SharpContextMenu;
using System;
using System.Diagnostics;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Runtime.InteropServices;
using System.Windows.Forms;
using Strings;

namespace FileMenu
{
    /// <summary>
    /// Registered as a COM shell extension for every directory and every file. The extension
    /// filtering happens in CreateMenu, so unsupported files get a strip with no items.
    /// </summary>
    [ComVisible(true)]
    [COMServerAssociation(AssociationType.Directory)]
    [COMServerAssociation(AssociationType.AllFiles)]
    public class FileMenuExtension : SharpContextMenu
    {

        /// <summary>
        /// Set on every launch to the executable name only. InstallDirectory is prepended when the
        /// process starts.
        /// </summary>
        private string m_exeName;

        /// <summary>
        /// The path the menu was last built for. Click handlers read it later, so it must still
        /// hold the selected item when an action fires.
        /// </summary>
        string currPath;

        /// <summary>
        /// Computed once, when the type loads, from the location of this assembly. The executable
        /// names are appended to it by plain concatenation, so the two parts must join into a valid
        /// path.
        /// </summary>
        public static readonly string InstallDirectory = Path.GetDirectoryName(Assembly.GetExecutingAssembly().Location) + StringTable.LoadString20();

        private ToolStripMenuItem toolStripMenuItemComp;

        private ContextMenuStrip m_menu = new ContextMenuStrip();

        protected override bool CanShowMenu()
        {
            // Zero or several selected items show no menu at all. Because of this, the loops in
            // CreateMenu only ever see exactly one path.
            if (SelectedItemPaths.Count() != 1) return false;
            // The menu is rebuilt each time Explorer asks to show it. The file-existence checks
            // therefore reflect the disk at that moment, not when the extension loaded.
            setMenuControls();
            return true;
        }

        private void setMenuControls()
        {
            m_menu.Dispose();
            m_menu = CreateMenu();
        }

        protected override ContextMenuStrip CreateMenu()
        {
            //  Clear the context menu - we're going to dynamically create it.
            m_menu.Items.Clear();

            // File.GetAttributes throws for a path that no longer exists, and nothing here catches
            // it.
            FileAttributes attr = System.IO.File.GetAttributes(SelectedItemPaths.First());

            if (attr.HasFlag(FileAttributes.Directory))
            {
                //  Create items for each of the item paths.

                foreach (var itemPath in SelectedItemPaths)
                {
                    // Must be assigned before BuildDirectoryMenu runs, because the file-existence
                    // test there reads this field.
                    currPath = itemPath;
                    BuildDirectoryMenu();
                }
            }
            else
            {
                foreach (var itemPath in SelectedItemPaths)
                {
                    String fileExtension = Path.GetExtension(itemPath);
                    currPath = itemPath;
                    // Only these three extensions get a submenu. The comparison ignores case, so
                    // an upper-case extension still matches.
                    if (fileExtension.Equals(StringTable.LoadString01(), StringComparison.CurrentCultureIgnoreCase) ||
                        fileExtension.Equals(StringTable.LoadString02(), StringComparison.CurrentCultureIgnoreCase) ||
                        fileExtension.Equals(StringTable.LoadString03(), StringComparison.CurrentCultureIgnoreCase))
                    {
                        BuildFileMenu();
                    }
                }
            }

            //  Return the menu.
            return m_menu;
        }

        /// <summary>
        /// Builds the folder submenu: two fixed actions, plus one more action when either expected
        /// file is present.
        /// </summary>
        protected void BuildDirectoryMenu()
        {

            //Pravljenje toolstrip items za Directory
            toolStripMenuItemComp = new ToolStripMenuItem
            {
                Text = StringTable.LoadString04(),
                Image = ImageResources.ToolbarIcon5()
            };

            //Pravljene submeni objekta i njegovog child objekta
            var toolStripMenuItemIseka = new ToolStripMenuItem
            {
                Text = StringTable.LoadString05(),
                Image = ImageResources.ToolbarIcon5(),
            };

            toolStripMenuItemComp.DropDownItems.Add(toolStripMenuItemIseka);

            //Pravljenje child objekta u skloppu glavnog objekta
            ToolStripMenuItem toolStripMenuItemSrez;
            // The suffixes are appended directly to the folder path, with no separator added here.
            // The check runs when the menu is built, not when the item is clicked.
            if (File.Exists(currPath + StringTable.LoadString06()) || File.Exists(currPath + StringTable.LoadString07()))
            {
                toolStripMenuItemSrez = new ToolStripMenuItem
                {
                    Text = StringTable.LoadString08(),
                    Image = ImageResources.ToolbarIcon6(),
                };
                toolStripMenuItemSrez.Click += ProcessStart;

                toolStripMenuItemComp.DropDownItems.Add(toolStripMenuItemSrez);
            }

            var toolStripMenuItemRuda = new ToolStripMenuItem
            {
                Text = StringTable.LoadString09(),
                Image = ImageResources.ToolbarIcon2(),
            };

            //Dodela akcija na svaki child objekat
            toolStripMenuItemIseka.Click += ProcessStart_Iseka;
            // The display order comes from the DropDownItems.Add calls, not from the order the
            // items are created.
            toolStripMenuItemRuda.Click += ProcessStart_Tovar;

            //Dodela svih child objeakata u docek item
            toolStripMenuItemComp.DropDownItems.Add(toolStripMenuItemRuda);

            //Brisanje svih objekata u argumentu i dodela docek itema
            m_menu.Items.Clear();
            // Clearing first guarantees a single top-level entry. Each build replaces whatever the
            // strip held before.
            m_menu.Items.Add(toolStripMenuItemComp);
        }

        /// <summary>
        /// Builds the file submenu. Each of the three extensions gets its own set of actions. The
        /// parent item is always added, even when no branch matches.
        /// </summary>
        protected void BuildFileMenu()
        {
            toolStripMenuItemComp = new ToolStripMenuItem
            {
                Text = StringTable.LoadString04(),
                Image = ImageResources.ToolbarIcon5()
            };

            if (string.Equals(Path.GetExtension(currPath), StringTable.LoadString01(), StringComparison.CurrentCultureIgnoreCase))
            {

                ToolStripMenuItem toolStripMenuItemSrez = new ToolStripMenuItem
                {
                    Text = StringTable.LoadString10(),
                    Image = ImageResources.ToolbarIcon7()
                };
                ToolStripMenuItem toolStripMenuItemIsekaONE = new ToolStripMenuItem
                {
                    Text = StringTable.LoadString11(),
                    Image = ImageResources.ToolbarIcon10()
                };
                ToolStripMenuItem toolStripMenuItemRuda = new ToolStripMenuItem
                {
                    Text = StringTable.LoadString12(),
                    Image = ImageResources.ToolbarIcon9()
                };
                ToolStripMenuItem toolStripMenuItemSimulation = new ToolStripMenuItem
                {
                    Text = StringTable.LoadString13(),
                    Image = ImageResources.ToolbarIcon8(),
                };
                ToolStripMenuItem toolStripMenuItemArfc = new ToolStripMenuItem
                {
                    Text = StringTable.LoadString05(),
                    Image = ImageResources.ToolbarIcon5(),
                };
                ToolStripMenuItem toolStripMenuItemAutoCont = new ToolStripMenuItem
                {
                    Text = StringTable.LoadString14(),
                    Image = ImageResources.ToolbarIcon4()
                };

                //Dodela akcija na svaki child objekat
                toolStripMenuItemSrez.Click += ProcessStart_S_IA;
                toolStripMenuItemIsekaONE.Click += ProcessStart_I_IA;
                toolStripMenuItemRuda.Click += ProcessStart_R_IA;
                toolStripMenuItemSimulation.Click += ProcessStart_Sim_IA;
                toolStripMenuItemArfc.Click += ProcessStart_C_IA;
                toolStripMenuItemAutoCont.Click += ProcessStart_Auto_IA;

                //Dodela svih child objeakata u docek item
                toolStripMenuItemComp.DropDownItems.Add(toolStripMenuItemArfc);
                // The item wired to ProcessStart_C_IA is listed first, even though it is created
                // after the others.
                toolStripMenuItemComp.DropDownItems.Add(toolStripMenuItemSrez);
                toolStripMenuItemComp.DropDownItems.Add(toolStripMenuItemIsekaONE);
                toolStripMenuItemComp.DropDownItems.Add(toolStripMenuItemRuda);
                toolStripMenuItemComp.DropDownItems.Add(toolStripMenuItemSimulation);
                toolStripMenuItemComp.DropDownItems.Add(toolStripMenuItemAutoCont);
            }
            else if (string.Equals(Path.GetExtension(currPath), StringTable.LoadString03(), StringComparison.CurrentCultureIgnoreCase))
            {
                ToolStripMenuItem toolStripMenuItemSrez = new ToolStripMenuItem
                {
                    Text = StringTable.LoadString10(),
                    Image = ImageResources.ToolbarIcon1()
                };
                ToolStripMenuItem toolStripMenuItemRuda = new ToolStripMenuItem
                {
                    Text = StringTable.LoadString05(),
                    Image = ImageResources.ToolbarIcon5(),
                };

                //Dodela akcija na svaki child objekat
                toolStripMenuItemSrez.Click += ProcessStart_S_TE;
                toolStripMenuItemRuda.Click += ProcessStart_R_TE;

                //Dodela svih child objeakata u docek item
                toolStripMenuItemComp.DropDownItems.Add(toolStripMenuItemRuda);
                toolStripMenuItemComp.DropDownItems.Add(toolStripMenuItemSrez);


            }
            else if (string.Equals(Path.GetExtension(currPath), StringTable.LoadString02(), StringComparison.CurrentCultureIgnoreCase))
            {
                ToolStripMenuItem toolStripMenuItemSrez = new ToolStripMenuItem
                {
                    Text = StringTable.LoadString10(),
                    Image = ImageResources.ToolbarIcon3()
                };

                ToolStripMenuItem toolStripMenuItemRuda = new ToolStripMenuItem
                {
                    Text = StringTable.LoadString05(),
                    Image = ImageResources.ToolbarIcon5(),
                };

                //Dodela akcija na svaki child objekat
                toolStripMenuItemSrez.Click += ProcessStart_S_OR;
                toolStripMenuItemRuda.Click += ProcessStart_R_OR;

                //Dodela svih child objeakata u docek item
                toolStripMenuItemComp.DropDownItems.Add(toolStripMenuItemRuda);
                toolStripMenuItemComp.DropDownItems.Add(toolStripMenuItemSrez);

            }

            //Brisanje svih objekata u argumentu i dodela docek itema
            m_menu.Items.Clear();
            m_menu.Items.Add(toolStripMenuItemComp);
        }

        /// <summary>
        /// Each handler only picks a mode string; the path always comes from currPath. Several
        /// handlers share a mode: LoadString22 is used by four of them and LoadString24 by three.
        /// </summary>
        private void ProcessStart(object sender, EventArgs e)
        {
            callStartyCSWithArgs(StringTable.LoadString21());
        }

        private void ProcessStart_S_IA(object sender, EventArgs e)
        {
            callStartyCSWithArgs(StringTable.LoadString24());
        }

        private void ProcessStart_S_TE(object sender, EventArgs e)
        {
            callStartyCSWithArgs(StringTable.LoadString24());
        }

        private void ProcessStart_I_IA(object sender, EventArgs e)
        {
            callStartyCSWithArgs(StringTable.LoadString25());
        }
        private void ProcessStart_R_IA(object sender, EventArgs e)
        {
            callStartyCSWithArgs(StringTable.LoadString26());
        }

        private void ProcessStart_R_TE(object sender, EventArgs e)
        {
            callStartyCSWithArgs(StringTable.LoadString22());
        }

        private void ProcessStart_Tovar(object sender, EventArgs e)
        {
            callStartyCSWithArgs(StringTable.LoadString23());
        }

        private void ProcessStart_R_OR(object sender, EventArgs e)
        {
            callStartyCSWithArgs(StringTable.LoadString22());
        }

        private void ProcessStart_S_OR(object sender, EventArgs e)
        {
            callStartyCSWithArgs(StringTable.LoadString24());
        }

        private void ProcessStart_Sim_IA(object sender, EventArgs e)
        {
            callStartyCSWithArgs(StringTable.LoadString27());
        }

        private void ProcessStart_C_IA(object sender, EventArgs e)
        {
            callStartyCSWithArgs(StringTable.LoadString22());
        }

        private void ProcessStart_Iseka(object sender, EventArgs e)
        {
            callStartyCSWithArgs(StringTable.LoadString22());
        }

        private void ProcessStart_Auto_IA(object sender, EventArgs e)
        {
            callStartyCSWithArgs(StringTable.LoadString28());
        }

        /// <summary>
        /// Prefers the first executable only on a 64-bit OS and only when that file exists;
        /// otherwise it falls back to the second. If neither exists, it warns and returns without
        /// starting anything.
        /// </summary>
        private void callStartyCSWithArgs(String args)
        {
            if (Environment.Is64BitOperatingSystem && File.Exists(InstallDirectory + StringTable.LoadString15()))
                m_exeName = StringTable.LoadString15();
            else if (File.Exists(InstallDirectory + StringTable.LoadString16()))
                m_exeName = StringTable.LoadString16();
            else
            {
                MessageBox.Show(StringTable.LoadString17(),
                                StringTable.LoadString04(),
                                MessageBoxButtons.OK, MessageBoxIcon.Warning);
                return;
            }
            // Prepare the process to run
            ProcessStartInfo start = new ProcessStartInfo
            {
                // Enter in the command line arguments, everything you would enter after the executable name itself
                Arguments = args + StringTable.LoadString18() + currPath + StringTable.LoadString19(),
                // Enter the executable to run, including the complete path
                FileName = InstallDirectory + m_exeName
            };
            // Run the external process & wait briefly
            using (Process proc = new Process
            {
                StartInfo = start
            })
            {
                // Process.Start throws if the file cannot be started, and the exception is not caught
                // here.
                proc.Start();

                // Blocks the Explorer thread for at most 100 ms, then returns whether or not the
                // process has exited. The started application keeps running afterwards.
                proc.WaitForExit(100);
            }
        }
    }
}
