/*
 * Copies the IMAP connection settings from the form into fields and passes SyncMailboxesViaImap to
 * StartRunThread. It also keeps and logs a list of the folders the run creates.
 */
using System;
using System.Collections.Generic;
using System.Threading;
using System.Windows.Forms;
using PstReader;

namespace PSTConverterWizard
{
    public partial class MainWindow
    {
        // The IMAP folders the run created.
        private readonly List<string> createdFolders = new List<string>();

        private void StartImapUpload()
        {
            serverHost = serverTextBox.Text.Trim();
            serverPort = (int)portBox.Value;
            loginUser = nameTextBox.Text.Trim();
            loginPassword = passwordTextBox.Text;
            imapProvider = imapProviderComboBox.SelectedIndex;
            loggingEnabled = loggingCheckBox.Checked;
            // With no source files nothing is started, but the settings above are still stored.
            if (srcMboxFiles.Count == 0)
                return;
            StartRunThread(SyncMailboxesViaImap);
        }

        private void RecordCreatedFolder(string folder)
        {
            createdFolders.Add(folder);
            WriteLogLine(ResourceStrings.GetString(23366) + folder);
        }
    }
}
