/*
 * These are the wizard form's event handlers. A background worker fills the folder tree, and the
 * tree is then refreshed on the UI thread. File browsing fills the folder box. Option controls
 * store their combo indices in fields. Grid rows are validated before conversion or migration
 * starts, chosen by operationMode. Selecting a tree node rebuilds its file path and may start a
 * background address read. The handlers share form state: currentPath, confirmed, scanThread,
 * nodeCache, cellValues, formatIndex and pstSizeIndex.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Diagnostics;
using System.IO;
using System.Threading;
using System.Windows.Forms;
using PstReader;

namespace PSTConverterWizard
{
    public partial class MainWindow : Form
    {
        /// <summary>
        /// This is a BackgroundWorker DoWork handler, so FillTree runs off the UI thread. Any
        /// exception it throws is caught and dropped here, so the worker finishes with no error
        /// result.
        /// </summary>
        private void FillTreeInBackground(object sender, DoWorkEventArgs e)
        {
            try
            {
                FillTree();
            }
            catch
            {
            }
        }

        /// <summary>
        /// Both branches do the same work. The Invoke branch moves it onto the UI thread when a
        /// worker thread calls this method. It clears confirmed, hides the scan controls, sorts the
        /// tree and sets currentPath: to the first root's FullPath, or to strSourceDirectory when
        /// the tree is empty.
        /// </summary>
        private void RefreshTreeView()
        {
            try
            {
                if (this.folderTree.InvokeRequired)
                {
                    this.Invoke(new MethodInvoker(delegate
                    {
                        cancelButton.Visible = false;
                        confirmed = false;
                        scanGroupBox.Visible = false;
                        folderTree.Sort();
                        if (folderTree.Nodes.Count > 0)
                        {
                            // A root node has no parent, so its FullPath is just its own text.
                            currentPath = folderTree.Nodes[0].FullPath;
                            folderTree.ExpandAll();
                            folderTree.SelectedNode = folderTree.Nodes[0];
                            folderTree.Focus();
                        }
                        else
                        {
                            currentPath = strSourceDirectory;
                            folderTree.ExpandAll();
                            folderTree.Focus();
                        }
                    }));
                }
                else
                {
                    cancelButton.Visible = false;
                    confirmed = false;
                    scanGroupBox.Visible = false;
                    folderTree.Sort();
                    if (folderTree.Nodes.Count > 0)
                    {
                        currentPath = folderTree.Nodes[0].FullPath;
                        folderTree.ExpandAll();
                        folderTree.SelectedNode = folderTree.Nodes[0];
                        folderTree.Focus();
                    }
                    else
                    {
                        currentPath = strSourceDirectory;
                        folderTree.ExpandAll();
                        folderTree.Focus();
                    }
                }

            }
            catch
            {

            }
        }

        private void BrowseFolder(object sender, EventArgs e)
        {
            try
            {
                // folderInfos is cleared before the dialog opens, so it stays empty even if the
                // user cancels.
                folderInfos.Clear();
                DialogResult dlgResult = openFileDialog.ShowDialog();
                if (dlgResult != DialogResult.Cancel)
                {
                    fileDialogShown = true;
                    string[] filenames = this.openFileDialog.FileNames;

                    int n = filenames.Length;
                    if (n > 0)
                    {

                        // Only the first file's directory is used. For "C:\mail\a.pst" the last
                        // separator is at index 7, so the box gets "C:\mail". A name with no
                        // separator leaves the box unchanged.
                        int nLastSlash = filenames[0].LastIndexOf(Path.DirectorySeparatorChar);
                        if (nLastSlash != -1)
                        {
                            string strsrcFolderPath = filenames[0].Substring(0, nLastSlash);
                            folderPathBox.Text = strsrcFolderPath;
                        }
                    }
                }
            }
            catch
            {
                // On any failure the scan group is hidden.
                scanGroupBox.Visible = false;
            }
        }

        /// <summary>
        /// confirmed becomes true only on Yes; RefreshTreeView clears it again.
        /// </summary>
        private void ConfirmStopScan(object sender, EventArgs e)
        {
            string message = ResourceStrings.GetString(3118);
            DialogResult dlgResult = MessageBox.Show(message, applicationTitle, MessageBoxButtons.YesNo, MessageBoxIcon.Question);
            if (dlgResult == DialogResult.Yes)
                confirmed = true;
            else
                confirmed = false;
        }

        void OnPstSizeChanged(object sender, EventArgs e)
        {
            // SelectedIndex is -1 when nothing is selected, and that value is stored as is.
            pstSizeIndex = pstSizeComboBox.SelectedIndex;

        }

        void OnSplitPstCheckChanged(object sender, EventArgs e)
        {
            // The size combo is enabled exactly when splitting is checked.
            if (splitPstCheckBox.Checked)
                pstSizeComboBox.Enabled = true;
            else
                pstSizeComboBox.Enabled = false;
        }

        private void OnHeaderClick(object sender, EventArgs e)
        {

        }

        private void OpenHelpLink(object sender, EventArgs e)
        {
            // The first resource string is passed as the program to start and the second as its
            // arguments.
            Process.Start(ResourceStrings.GetString(22513), ResourceStrings.GetString(34064));
        }

        private void OnPageShown(object sender, EventArgs e)
        {
        }

        void OnFormatIndexChanged(object sender, EventArgs e)
        {
            // OnFormatIndexCommitted writes this same field too, so the value from whichever event
            // fires last is kept.
            formatIndex = formatComboBox.SelectedIndex;

        }

        void OnEnableFormatChanged(object sender, EventArgs e)
        {
            if (enableFormatCheck.Checked)
                formatComboBox.Enabled = true;
            else
                formatComboBox.Enabled = false;
        }

        private void OnStepTwoLoad(object sender, EventArgs e)
        {
        }

        private void OnStepThreeLoad(object sender, EventArgs e)
        {
        }

        private void OnStepFourLoad(object sender, EventArgs e)
        {
        }

        private void OnStepFiveLoad(object sender, EventArgs e)
        {
        }

        private void OnGridCellClick(object sender, DataGridViewCellEventArgs e)
        {
            // Row index -1 is the header row, so only data-row clicks in column 2 open the menu.
            // Tag carries the row index to the menu's handlers.
            if (e.RowIndex >= 0 && e.ColumnIndex == 2)
            {
                gridContextMenu.Tag = e.RowIndex;
                gridContextMenu.Show(Cursor.Position);
            }
        }

        private void ValidateAndAdvance(object sender, EventArgs e)
        {
            // allDefault stays true only if every row that parsed equals the default resource
            // string. It is also true when the grid is empty or every row threw.
            bool allDefault = true;
            cellValues.Clear();
            foreach (DataGridViewRow row in itemsGrid.Rows)
            {
                try
                {
                    // A null cell value throws here, and the outer catch skips that row, so
                    // cellValues then has fewer entries than the grid has rows.
                    string cellValue = row.Cells[1].Value.ToString();
                    try
                    {
                        int index = cellValue.IndexOf(ResourceStrings.GetString(14622), 0);
                        if (index != -1)
                        {
                            // Remove(0, index + 1) drops everything before the marker plus the
                            // marker's first character. For index 4, the first 5 characters go.
                            cellValue = cellValue.Remove(0, index + 1);
                            cellValue = cellValue.Replace(ResourceStrings.GetString(34149), "");
                            cellValue = cellValue.Replace(ResourceStrings.GetString(14627), "");
                        }
                    }
                    catch
                    {
                    }
                    cellValues.Add(cellValue);
                    if (cellValue != ResourceStrings.GetString(5445))
                    {
                        allDefault = false;
                    }
                }
                catch
                {
                }
            }

            if (allDefault)
            {
                MessageBox.Show(ResourceStrings.GetString(34152), applicationTitle, MessageBoxButtons.OK, MessageBoxIcon.Exclamation);
            }
            else
            {
                convertButton.Enabled = false;
                wizardTabs.SelectedIndex = 0;
                // Mode 24 starts a conversion and modes 25 and 26 start a server migration. Any
                // other mode only disables the button and switches to the first tab.
                if (operationMode == 24)
                {
                    StartConversion();
                }
                else if (operationMode == 25 || operationMode == 26)
                {
                    StartServerMigration();
                }
            }
        }

        private void ResetWizardPage(object sender, EventArgs e)
        {
            // This returns to the first tab, hides progress and status, and shows the mailbox
            // fields. The password fields are shown in every mode except 24.
            wizardTabs.SelectedIndex = 0;
            progressBar.Visible = false;
            statusLabel.Visible = false;
            statusLabel.Text = "";
            statusText = ResourceStrings.GetString(4925);
            sourceComboBox.Enabled = false;
            sourceComboBox.Visible = false;
            sourceLabel.Visible = false;
            folderLabel.Visible = false;
            destinationTextBox.Visible = false;
            browseButton.Visible = false;
            mailboxLabel.Visible = true;
            mailboxTextBox.Visible = true;
            if (operationMode == 24)
            {
                passwordLabel.Visible = false;
                passwordTextBox.Visible = false;
            }
            else
            {
                passwordLabel.Visible = true;
                passwordTextBox.Visible = true;
            }
            // The credential and server boxes are re-enabled, since they may have been disabled
            // earlier.
            mailboxTextBox.Enabled = true;
            passwordTextBox.Enabled = true;
            serverTextBox.Enabled = true;
            nameTextBox.Enabled = true;
            nextButton.Text = ResourceStrings.GetString(2651);
        }

        private void OnTabSelected(object sender, EventArgs e)
        {
            // The tab is identified by its trimmed caption compared against a resource string.
            // Other tabs leave the button text unchanged.
            string tabText = wizardTabs.SelectedTab.Text.Trim();
            if (tabText == ResourceStrings.GetString(2605))
            {
                nextButton.Text = ResourceStrings.GetString(2634);
                if (operationMode == 24 || operationMode == 25 || operationMode == 26)
                {
                    // In modes 24 to 26, a checked impersonation box replaces the text just set.
                    if (impersonateCheckBox.Checked)
                    {
                        nextButton.Text = ResourceStrings.GetString(2651);
                    }
                }
            }
        }

        void OnFormatIndexCommitted(object sender, EventArgs e)
        {
            formatIndex = formatComboBox.SelectedIndex;
        }

        private void OnImpersonateCheckChanged(object sender, EventArgs e)
        {
            // This mirrors the checkbox state into the next button's caption.
            if (impersonateCheckBox.Checked)
                nextButton.Text = ResourceStrings.GetString(2651);
            else
                nextButton.Text = ResourceStrings.GetString(2590);
        }

        private void OnFolderSelected(object sender, TreeViewEventArgs e)
        {
            try
            {
                // Any running scan is stopped, with a one-second pause before the new one starts.
                // If scanThread is null, the exception is caught and the new scan still starts.
                scanThread.Abort();
                Thread.Sleep(1000);
            }
            catch
            {
            }
            try
            {
                StartScanForSelection();
            }
            catch
            {
            }
        }

        private void StartScanForSelection()
        {
            try
            {
                string nodePath = string.Empty;
                List<string> pathParts = new List<string>();
                // An empty currentPath means the tree has no usable root, so nothing is scanned.
                if (currentPath == string.Empty)
                {
                    return;
                }

                FileNameClosure fileContext = new FileNameClosure();
                nodePath = string.Empty;
                pathParts.Clear();
                // Node names are collected leaf first. Nodes named after this machine are skipped,
                // so the machine's root node adds nothing to the path.
                pathParts.Add(folderTree.SelectedNode.Name);
                TreeNode parent = folderTree.SelectedNode.Parent;
                while (parent != null)
                {
                    if (parent.Name != Environment.MachineName)
                    {
                        pathParts.Add(parent.Name);
                    }
                    parent = parent.Parent;
                }

                string filePath = string.Empty;
                fileContext.fileName = string.Empty;
                bool fileFound = false;
                int innerStart = 0;
                // Parts are joined root first with the separator string, and File.Exists is
                // checked on each prefix. Take parts [Inbox, a.pst, C:]: at i=2 the path is "C:"
                // plus the separator; at i=1 the path ending in a.pst exists, so innerStart
                // becomes 0 and the loop stops.
                for (int i = pathParts.Count - 1; i >= 0; i--)
                {
                    filePath += pathParts[i];
                    if (File.Exists(filePath))
                    {
                        innerStart = i - 1;
                        fileFound = true;
                        fileContext.fileName = filePath;
                        break;
                    }
                    if (i != 0)
                        filePath += ResourceStrings.GetString(4902);
                }

                // The true argument counts all descendants, not just direct children.
                int childCount = folderTree.SelectedNode.GetNodeCount(true);
                bool isCached = false;
                // nodeCache is compared by reference, so only the same TreeNode object counts as
                // cached.
                for (int i = 0; i < nodeCache.Count; i++)
                {
                    if (folderTree.SelectedNode == nodeCache[i])
                    {
                        isCached = true;
                        break;
                    }
                }

                // A direct read is tried when the selected node is itself the file node with no
                // descendants, or when the node is cached. For parts [a.pst, C:], the file is
                // found at i=0, which gives innerStart -1.
                if ((innerStart == -1 && fileFound && childCount <= 0) || isCached)
                {
                    if (scanThread != null && scanThread.IsAlive)
                    {
                        scanThread.Abort();
                    }
                    // The scan controls are shown before the thread starts. ImportClosure carries
                    // the file name, the form and the node into the worker.
                    if (ReadMboxAddresses(folderTree.SelectedNode, fileContext.fileName, true))
                    {
                        ImportClosure import = new ImportClosure();
                        import.nameContext = fileContext;
                        import.owner = this;
                        scanGroupBox.Visible = true;
                        cancelButton.Visible = true;
                        import.node = folderTree.SelectedNode;
                        scanThread = new Thread(new ThreadStart(import.ReadAddresses));
                        scanThread.Start();
                        return;
                    }
                }

                nodePath = string.Empty;
                // This joins the parts below the file, from innerStart down to the leaf. In the
                // example above it gives "Inbox".
                if (fileFound && innerStart >= 0)
                {
                    for (int i = innerStart; i >= 0; i--)
                    {
                        nodePath += pathParts[i];
                        if (i != 0)
                            nodePath += ResourceStrings.GetString(18736);
                    }
                }

                if (fileContext.fileName.Length > 0)
                    currentPath = fileContext.fileName;
                currentPath = filePath;
                filePath = filePath.Replace(currentPath, string.Empty);
            }
            catch
            {
            }
        }
    }
}
