/*
 * Checks the source page. FillTree and RefreshTreeView list the chosen folder's files under a root
 * node named after the machine. Selecting an mbox node starts a background scan that adds one
 * child node per address found. Select sets the node, then pumps messages until scanThread ends so
 * the scan's updates reach the tree.
 */
using System;
using System.IO;
using System.Threading;
using System.Windows.Forms;
using Xunit;

namespace PSTConverterWizard.Tests
{
    public class ScanTests
    {
        [Fact]
        public void ChosenFilesAreListedAndAnMboxFilesAddressesScanned()
        {
            string folder = Wizard.NewFolder();
            string mbox = "";
            // Each To header is folded onto a second line, so three messages give six addresses,
            // first1 to first3 and second1 to second3, and the folded ones are found only if
            // continuation lines are joined.
            for (int index = 1; index <= 3; index++)
                mbox += "From sender@example.org Tue Dec  1 10:00:00 2026\nFrom: sender@example.org\nTo: first" + index + "@example.org,\n\tsecond"
                    + index + "@example.org\nSubject: Message " + index + "\n\nHello\n\n";
            File.WriteAllText(Path.Combine(folder, "three.mbox"), mbox);
            // An empty mbox must scan to no children and leave the scan box hidden.
            File.WriteAllText(Path.Combine(folder, "empty.mbox"), "");
            Dbx.Write(Path.Combine(folder, "store.dbx"), Dbx.Message("One", "a@example.org", "b@example.org"));
            using (Wizard wizard = new Wizard())
            {
                wizard.Get<TextBox>("folderPathBox").Text = folder;
                wizard.Call("FillTree");
                wizard.Call("RefreshTreeView");
                TreeView tree = wizard.Get<TreeView>("folderTree");
                Assert.Equal(Environment.MachineName, tree.Nodes[0].Name);
                // All three files are sources, the empty mbox and the DBX included.
                Assert.Equal(3, wizard.Get<System.Collections.Generic.List<string>>("srcMboxFiles").Count);
                Assert.Single(tree.Nodes.Find("store.dbx", true));

                TreeNode three = tree.Nodes.Find("three.mbox", true)[0];
                Select(wizard, tree, three);
                Assert.Equal(6, three.Nodes.Count);
                Assert.True(three.Nodes.ContainsKey("second2@example.org"));

                TreeNode empty = tree.Nodes.Find("empty.mbox", true)[0];
                Select(wizard, tree, empty);
                Assert.Empty(empty.Nodes);
                Assert.False(wizard.Get<GroupBox>("scanGroupBox").Visible);
            }
        }

        private static void Select(Wizard wizard, TreeView tree, TreeNode node)
        {
            tree.SelectedNode = node;
            // The thread is read after selecting because selecting is what starts it; null means
            // no scan was started.
            Thread scan = wizard.Get<Thread>("scanThread");
            DateTime end = DateTime.Now.AddSeconds(20);
            // Waits at most 20 seconds, pumping messages meanwhile.
            while (scan != null && scan.IsAlive && DateTime.Now < end)
                Application.DoEvents();
        }

        [Fact]
        public void CancelAsksAndStopsTheScan()
        {
            // The Yes answer accepts the box ConfirmStopScan shows, and confirmed is then set.
            using (Wizard wizard = new Wizard { Answer = DialogResult.Yes })
            {
                wizard.Call("ConfirmStopScan", null, EventArgs.Empty);
                Assert.Equal(new[] { PstReader.ResourceStrings.GetString(3118) }, wizard.Messages);
                Assert.True(wizard.Get<bool>("confirmed"));
            }
        }
    }
}
