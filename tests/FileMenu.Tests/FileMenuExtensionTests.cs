using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Threading;
using System.Windows.Forms;
using SharpShell.Attributes;
using Strings;
using Xunit;

// The tests share the tool copies in InstallDirectory, so they run one at a time.
[assembly: CollectionBehavior(DisableTestParallelization = true)]

namespace FileMenu.Tests
{
    /// <summary>
    /// Each test asks FileMenuExtension for its menu as the shell stand-in does, and picks items
    /// through their own Click handlers. InstallDirectory is this test assembly's output folder.
    /// </summary>
    public class FileMenuExtensionTests : IDisposable
    {
        static readonly string Tool = FileMenuExtension.InstallDirectory + StringTable.LoadString16();
        static readonly string Tool64 = FileMenuExtension.InstallDirectory + StringTable.LoadString15();
        readonly string folder = Path.Combine(Path.GetTempPath(), Path.GetRandomFileName());

        public FileMenuExtensionTests()
        {
            Directory.CreateDirectory(folder);
        }

        public void Dispose()
        {
            Directory.Delete(folder, true);
            // The tool copies are removed after each test so the next test starts with no tool
            // present, which MissingToolWarnsAndStartsNothing relies on.
            foreach (string file in new[] { Tool, Tool + ".log", Tool64, Tool64 + ".log" })
                File.Delete(file);
        }

        static ContextMenuStrip Menu(params string[] paths)
        {
            return new FileMenuExtension().GetMenu(paths);
        }

        /// <summary>
        /// The items under the menu's single top item, LoadString04.
        /// </summary>
        static List<ToolStripItem> Items(string path)
        {
            // Single also checks that the menu has exactly one top item.
            var top = (ToolStripMenuItem)Menu(path).Items.Cast<ToolStripItem>().Single();
            Assert.Equal(StringTable.LoadString04(), top.Text);
            return top.DropDownItems.Cast<ToolStripItem>().ToList();
        }

        string MakeFile(string name)
        {
            string path = Path.Combine(folder, name);
            File.WriteAllText(path, "");
            return path;
        }

        static void PlaceTool(string tool)
        {
            // Overwriting lets a test place the same tool again without failing.
            File.Copy(Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "ToolStandIn.exe"), tool, true);
        }

        /// <summary>
        /// Picks the item, then waits, bounded, for the line the started tool logs, and returns
        /// it: the tool's path, then the mode (none where it is empty) and the selected path.
        /// </summary>
        static string Pick(ToolStripItem item, string tool)
        {
            item.PerformClick();
            string log = tool + ".log";
            // Bounded at 300 waits of 100 ms, about 30 seconds. A line counts only once it ends
            // with a newline, so a log still being written is not read.
            for (int wait = 0; wait < 300 && !(File.Exists(log) && File.ReadAllText(log).EndsWith(Environment.NewLine)); wait++)
                Thread.Sleep(100);
            // Single fails if the click started the tool more than once or if the log holds a
            // stale line.
            string line = File.ReadAllLines(log).Single();
            // Deleting the log makes the next Pick on the same tool wait for a fresh line.
            File.Delete(log);
            return line;
        }

        static string Started(string tool, string mode, string path)
        {
            // Empty parts are dropped, so an empty mode gives the tool path and the selected path
            // with one space between them.
            return string.Join(" ", new[] { tool, mode, path }.Where(part => part.Length > 0));
        }

        [Fact]
        public void ShellShowsTheMenuForFoldersAndFiles()
        {
            var associations = typeof(FileMenuExtension)
                .GetCustomAttributes(typeof(COMServerAssociationAttribute), false)
                .Cast<COMServerAssociationAttribute>()
                .Select(attribute => attribute.AssociationType);
            // Sorted, because reflection does not promise an order for attributes.
            Assert.Equal(new[] { AssociationType.Directory, AssociationType.AllFiles }, associations.OrderBy(type => type).ToArray());
        }

        [Fact]
        public void PlainFolderGetsTwoItemsThatStartTheTool()
        {
            PlaceTool(Tool);
            var items = Items(folder);
            // With no suffix file beside the folder, the middle item is absent.
            Assert.Equal(new[] { StringTable.LoadString05(), StringTable.LoadString09() }, items.Select(item => item.Text));
            Assert.Equal(Started(Tool, StringTable.LoadString22(), folder), Pick(items[0], Tool));
            Assert.Equal(Started(Tool, StringTable.LoadString23(), folder), Pick(items[1], Tool));
        }

        [Fact]
        public void FolderHoldingEitherFileGetsTheMiddleItem()
        {
            PlaceTool(Tool);
            foreach (string suffix in new[] { StringTable.LoadString06(), StringTable.LoadString07() })
            {
                // The extension appends the suffix to the folder's path, and so does this test.
                File.WriteAllText(folder + suffix, "");
                var items = Items(folder);
                Assert.Equal(new[] { StringTable.LoadString05(), StringTable.LoadString08(), StringTable.LoadString09() },
                             items.Select(item => item.Text));
                Assert.Equal(Started(Tool, StringTable.LoadString21(), folder), Pick(items[1], Tool));
                // Each suffix file is removed before the next one is tried, so each file alone
                // must bring the middle item.
                File.Delete(folder + suffix);
            }
        }

        [Fact]
        public void FirstExtensionGetsSixItemsInAnyLetterCase()
        {
            PlaceTool(Tool);
            string file = MakeFile("a" + StringTable.LoadString01());
            var items = Items(file);
            var texts = new[] { StringTable.LoadString05(), StringTable.LoadString10(), StringTable.LoadString11(),
                                StringTable.LoadString12(), StringTable.LoadString13(), StringTable.LoadString14() };
            var modes = new[] { StringTable.LoadString22(), StringTable.LoadString24(), StringTable.LoadString25(),
                                StringTable.LoadString26(), StringTable.LoadString27(), StringTable.LoadString28() };
            Assert.Equal(texts, items.Select(item => item.Text));
            for (int n = 0; n < items.Count; n++)
                Assert.Equal(Started(Tool, modes[n], file), Pick(items[n], Tool));

            // The extension in upper case must give the same six items.
            string upper = MakeFile("b" + StringTable.LoadString01().ToUpperInvariant());
            Assert.Equal(texts, Items(upper).Select(item => item.Text));
        }

        [Fact]
        public void SecondAndThirdExtensionsGetTwoItems()
        {
            PlaceTool(Tool);
            foreach (string extension in new[] { StringTable.LoadString03(), StringTable.LoadString02() })
            {
                string file = MakeFile("a" + extension);
                var items = Items(file);
                Assert.Equal(new[] { StringTable.LoadString05(), StringTable.LoadString10() }, items.Select(item => item.Text));
                Assert.Equal(Started(Tool, StringTable.LoadString22(), file), Pick(items[0], Tool));
                Assert.Equal(Started(Tool, StringTable.LoadString24(), file), Pick(items[1], Tool));
            }
        }

        [Fact]
        public void NothingToOfferGivesNoMenuOrAnEmptyOne()
        {
            // A selection of two paths gives no menu at all.
            Assert.Null(Menu(folder, MakeFile("a" + StringTable.LoadString01())));
            // A lone file with an unknown extension gives a menu with no items.
            Assert.Empty(Menu(MakeFile("a.other")).Items);
        }

        [Fact]
        public void SixtyFourBitToolIsPreferredWhereTheOsIs()
        {
            PlaceTool(Tool);
            PlaceTool(Tool64);
            // Both copies are placed, so only the OS decides which one is started.
            string expected = Environment.Is64BitOperatingSystem ? Tool64 : Tool;
            Assert.Equal(Started(expected, StringTable.LoadString22(), folder), Pick(Items(folder)[0], expected));
        }

        [Fact]
        public void MissingToolWarnsAndStartsNothing()
        {
            string caption = null;
            // A Windows Forms timer ticks on this thread, so it can close the warning while
            // PerformClick is still waiting on it.
            var timer = new System.Windows.Forms.Timer { Interval = 200 };
            timer.Tick += (sender, e) =>
            {
                Form box = Application.OpenForms.Cast<Form>().LastOrDefault();
                // Ticks before the warning opens do nothing.
                if (box == null) return;
                caption = box.Text;
                box.Close();
            };
            timer.Start();
            Items(folder)[0].PerformClick();
            timer.Dispose();
            Assert.Equal(StringTable.LoadString04(), caption);
            // Neither tool may have been started.
            Assert.False(File.Exists(Tool + ".log") || File.Exists(Tool64 + ".log"));
        }

        [Fact]
        public void ItemsShowTheirTextAlone()
        {
            // The suffix file makes the folder's menu include the middle item too.
            File.WriteAllText(folder + StringTable.LoadString06(), "");
            foreach (string path in new[] { folder, MakeFile("a" + StringTable.LoadString01()),
                                            MakeFile("a" + StringTable.LoadString02()), MakeFile("a" + StringTable.LoadString03()) })
            {
                var top = (ToolStripMenuItem)Menu(path).Items[0];
                Assert.Null(top.Image);
                Assert.All(top.DropDownItems.Cast<ToolStripItem>(), item => Assert.Null(item.Image));
            }
        }
    }
}
