/*
 * Fills the source tree. A start request or Enter in the folder box runs fillTreeWorker when it is
 * idle. FillTree gathers the files, stores them in srcMboxFiles and builds rootNode, then replaces
 * the shown tree on the UI thread. The completed event refreshes the view. The other methods add
 * address nodes, clean header text and apply localized labels.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.IO;
using System.Text;
using System.Text.RegularExpressions;
using System.Windows.Forms;
using PstReader;

namespace PSTConverterWizard
{
    public partial class MainWindow
    {
        private void StartFillTree(object sender, EventArgs e)
        {
            // RunWorkerAsync throws while the worker is busy, so a request made during a running
            // fill is ignored.
            if (!fillTreeWorker.IsBusy)
                fillTreeWorker.RunWorkerAsync();
        }

        private void OnFolderPathKeyDown(object sender, KeyEventArgs e)
        {
            if (e.KeyCode == Keys.Enter)
                StartFillTree(sender, e);
        }

        // Lists the chosen source files (or the mail files of the folder typed in folderPathBox)
        // under a root node named after the machine.
        private void FillTree()
        {
            // Files chosen in the dialog take precedence, and the folder is scanned only when none
            // were chosen and it exists.
            List<string> files = new List<string>(openFileDialog.FileNames);
            string folder = folderPathBox.Text.Trim();
            if (files.Count == 0 && Directory.Exists(folder))
            {
                foreach (string file in Directory.GetFiles(folder))
                {
                    // The extension is lower-cased first, so ".MBOX" matches as well.
                    if (Array.IndexOf(new[] { ".dbx", ".mbox", ".mbx" }, Path.GetExtension(file).ToLowerInvariant()) != -1)
                        files.Add(file);
                }
            }
            srcMboxFiles.Clear();
            strSourceDirectory = folder.Replace('/', '\\');
            rootNode = new TreeNode(Environment.MachineName);
            rootNode.Name = Environment.MachineName;
            foreach (string file in files)
            {
                srcMboxFiles.Add(file.Replace('/', '\\'));
                // srcMboxFiles keeps backslash paths, while the tree gets the same path with
                // forward slashes; for example, C:\mail\a.mbox is passed as C:/mail/a.mbox.
                AddPathToTree(rootNode, file.Replace('\\', '/'));
            }
            foreach (TreeNode topNode in rootNode.Nodes)
            {
                // A top node with empty text is labelled "/" so it still shows.
                if (topNode.Text.Length == 0)
                    topNode.Text = "/";
            }
            // The tree control is touched only on the UI thread. rootNode is added only when at
            // least one file was found, otherwise the tree is left empty.
            RunOnUiThread(delegate
            {
                folderTree.Nodes.Clear();
                nodeCache.Clear();
                if (files.Count > 0)
                    AddRootNode();
            });
        }

        private void OnFillTreeCompleted(object sender, RunWorkerCompletedEventArgs e)
        {
            RefreshTreeView();
        }

        private void AddAddressNode(string address, TreeNode node)
        {
            address = address.Trim();
            if (address.Length > 0)
                RunOnUiThread(delegate
                {
                    // The trimmed address serves as both key and text, so it is added to a node
                    // only once; blank addresses are skipped before this.
                    if (!node.Nodes.ContainsKey(address))
                        node.Nodes.Add(address, address);
                });
        }

        // Puts the controls back after an address scan or a failed connect.
        private void RestoreScanControls()
        {
            RunOnUiThread(delegate
            {
                scanGroupBox.Visible = false;
                cancelButton.Visible = false;
                nextButton.Enabled = true;
                convertButton.Enabled = true;
            });
        }

        private void NormalizeContentString(ref string text)
        {
            // Encoded words are decoded from the string's UTF-8 bytes. Then every run of
            // whitespace, line breaks included, becomes one space and the ends are trimmed; for
            // example, "Re:\r\n  Hi " gives "Re: Hi".
            text = MimeKit.Utils.Rfc2047.DecodeText(Encoding.UTF8.GetBytes(text));
            text = Regex.Replace(text, @"\s+", " ").Trim();
        }

        private void ApplySourceLabels(object sender, EventArgs e)
        {
            string description = descriptionLabel.Text;
            string found = foundLabel.Text;
            string source = mailSourceLabel.Text;
            string browse = sourceBrowseButton.Text;
            string newMailboxName = string.Empty;
            string group = scanGroupBox.Text;
            string migrateAll = string.Empty;
            // Each current label text is passed by reference and the text that comes back is
            // written to its control.
            LoadLocalizedLabels(ref description, ref found, ref source, ref browse, ref newMailboxName, ref group, ref migrateAll);
            descriptionLabel.Text = description;
            foundLabel.Text = found;
            mailSourceLabel.Text = source;
            sourceBrowseButton.Text = browse;
            scanGroupBox.Text = group;
        }
    }
}
