/*
 * Turns the wizard's target choice into a run. The chosen name's position in targetNames becomes
 * operationMode, which decides which controls show and, through targetSavingTypes, which saving
 * type a run uses. From the source tab, Next only moves to the target tab; after that it sends
 * Exchange targets to the mailbox connection, IMAP targets to the upload, and every other target
 * to ConvertFiles on a background thread. ConvertFiles opens the shared outputs (PST store, Notes
 * database, mbox writer) and hands each source file to ReadFolderStructure. UI updates from that
 * thread go through RunOnUiThread.
 */
using System;
using System.IO;
using System.Text;
using System.Threading;
using System.Windows.Forms;
using Aspose.Email;
using Aspose.Email.Mapi;
using Aspose.Email.Storage.Mbox;
using Aspose.Email.Storage.Pst;
using PstReader;

namespace PSTConverterWizard
{
    public partial class MainWindow
    {
        // operationMode is the index of the chosen target in this list; the README holds the table.
        private static readonly string[] targetNames =
        {
            "PST file", "MSG files", "EML files", "EMLX files", "MBOX file", "PDF files", "TIFF images", "MHT files",
            "RTF documents", "EML files (dated)", "Lotus Notes", "HTML files", "MBOX file (one writer)", "DOC documents",
            "Text documents", null, "Maildir files", "ICS calendar", "VCF contacts", "CSV file", "ODT documents",
            "IMAP server", "MBOX per folder", "Gmail (IMAP)", "Office 365", "Exchange Server", "Hosted Exchange",
            "Yahoo Mail (IMAP)", "IMAP account root", "Hosted IMAP", "Other IMAP account"
        };

        /// <summary>
        /// Parallel to targetNames, entry for entry, and several targets share a saving type: EML
        /// and EMLX both map to 2, MHT and HTML both map to 3, and every IMAP-style target maps to
        /// 21. The -1 sits under the null name, which never reaches the combo box.
        /// </summary>
        private static readonly int[] targetSavingTypes =
        {
            0, 1, 2, 2, 4, 5, 6, 3, 8, 9, 10, 3, 12, 7, 23, -1, 16, 17, 18, 19, 20, 21, 22, 21, 24, 11, 11, 21, 21, 21, 21
        };

        /// <summary>
        /// Modes 24, 25 and 26 are Office 365, Exchange Server and Hosted Exchange; Office 365 maps
        /// to saving type 24, while the other two share 11.
        /// </summary>
        private bool IsExchangeTarget { get { return operationMode == 24 || operationMode == 25 || operationMode == 26; } }

        /// <summary>
        /// Checks the saving type, not the index, so IMAP server, Gmail, Yahoo Mail and the other
        /// IMAP entries all count.
        /// </summary>
        private bool IsImapTarget { get { return targetSavingTypes[operationMode] == 21; } }

        private void OnTargetSelected(object sender, EventArgs e)
        {
            // The combo box leaves out the null entry, but IndexOf searches the full array, so
            // operationMode stays aligned with targetSavingTypes; for example, Maildir files is
            // item 15 in the list but index 16 here.
            operationMode = Array.IndexOf(targetNames, targetComboBox.SelectedItem);
            bool fileTarget = !IsExchangeTarget && !IsImapTarget;
            folderLabel.Visible = true;
            destinationTextBox.Visible = true;
            browseButton.Visible = fileTarget;
            mailboxLabel.Visible = mailboxTextBox.Visible = IsExchangeTarget;
            // The password is asked for on every IMAP target and on Exchange Server and Hosted
            // Exchange, but not on Office 365 (mode 24).
            passwordLabel.Visible = passwordTextBox.Visible = IsImapTarget || (IsExchangeTarget && operationMode != 24);
            impersonateCheckBox.Visible = createFolderCheckBox.Visible = IsExchangeTarget;
            serverLabel.Visible = serverTextBox.Visible = portBox.Visible = nameLabel.Visible = nameTextBox.Visible = IsImapTarget;
            imapProviderComboBox.Visible = useChilkatCheckBox.Visible = loggingCheckBox.Visible = IsImapTarget;
            // Splitting applies only to the PST target.
            splitPstCheckBox.Visible = pstSizeComboBox.Visible = operationMode == 0;
        }

        private void BrowseDestination(object sender, EventArgs e)
        {
            if (folderBrowserDialog.ShowDialog() == DialogResult.OK)
                destinationTextBox.Text = folderBrowserDialog.SelectedPath;
        }

        private void OnNextClick(object sender, EventArgs e)
        {
            if (wizardTabs.SelectedIndex == 0)
            {
                // From the source tab, Next only advances to the target tab; the run starts on a
                // later press.
                wizardTabs.SelectedIndex = 1;
                return;
            }
            // Cleared before each run so that a stop from an earlier run does not end the new one
            // at once.
            abortRequested = false;
            if (IsExchangeTarget)
                ConnectMailboxes();
            else if (IsImapTarget)
                StartImapUpload();
            else
                StartFileConversion();
        }

        private void StartFileConversion()
        {
            string destination = destinationTextBox.Text.Trim();
            // With no source files or a blank destination, the click does nothing and shows no
            // message.
            if (srcMboxFiles.Count == 0 || destination.Length == 0)
                return;
            // Read here on the UI thread and captured by the lambda, so the background run keeps
            // this value even if the selection changes later.
            int savingType = targetSavingTypes[operationMode];
            StartRunThread(() => ConvertFiles(savingType, destination));
        }

        // Shows the progress and runs the conversion or migration off the UI thread.
        private void StartRunThread(ThreadStart run)
        {
            nextButton.Enabled = false;
            progressBar.Style = ProgressBarStyle.Marquee;
            progressBar.Visible = true;
            statusLabel.Visible = true;
            Thread runThread = new Thread(run);
            // A background thread does not keep the process alive once the window closes; Next
            // stays disabled until RestoreControls enables it again.
            runThread.IsBackground = true;
            runThread.Start();
        }

        private void ConvertFiles(int savingType, string destination)
        {
            try
            {
                string separator = ResourceStrings.GetString(4902);
                // Saving types 7, 8 and 20 are the DOC, RTF and ODT targets, which need the office
                // converter; it is created once per run, before the file loop.
                if (savingType == 7 || savingType == 8 || savingType == 20)
                    officeConverter = new SautinSoft.UseOffice();
                // The Lotus Notes target writes all source files into one database, opened before
                // the loop.
                if (savingType == 10)
                    OpenNotesDatabase(destination);
                for (int fileIndex = 0; fileIndex < srcMboxFiles.Count; fileIndex++)
                {
                    // The stop flag is checked here once per source file.
                    if (abortRequested)
                        break;
                    string sourcePath = srcMboxFiles[fileIndex];
                    // Keeps the text after the last backslash, so C:\Mail\Inbox.mbox gives
                    // Inbox.mbox; with no backslash, LastIndexOf returns -1 and the whole path is
                    // kept.
                    currentFileName = sourcePath.Substring(sourcePath.LastIndexOf('\\') + 1);
                    string folderPath = destination + separator + currentFileName;
                    Directory.CreateDirectory(folderPath);
                    // Only the PST target gets a folder here: OpenPstFolder creates the store on
                    // the first file and adds one subfolder per source file to that same store.
                    FolderInfo pstFolder = savingType == 0 ? OpenPstFolder(destination, currentFileName) : null;
                    // The one-writer mbox target opens a new writer for each source file, inside
                    // that file's output folder.
                    if (savingType == 12)
                        mboxWriter = new MboxrdStorageWriter(folderPath + separator + currentFileName + ResourceStrings.GetString(30834), false);
                    ReadFolderStructure(savingType, pstFolder, folderPath, sourcePath, currentFileName, null, null, null, null);
                }
                // Disposing and clearing the store lets the next run create a new one instead of
                // reaching this closed store.
                if (personalStorage != null)
                {
                    personalStorage.Dispose();
                    personalStorage = null;
                }
                // The message and the log line differ for a stopped run and a finished one.
                string message = ResourceStrings.GetString(abortRequested ? 21949 : 21988) + Environment.NewLine + destination;
                WriteLogLine(ResourceStrings.GetString(abortRequested ? 22163 : 22218));
                // Controls are restored before the message boxes, which block this thread until
                // they are dismissed.
                RestoreControls();
                MainWindow.TopMostMessageBox.Show(message, applicationTitle);
                if (showSummary)
                    MainWindow.TopMostMessageBox.Show(ResourceStrings.GetString(22303), applicationTitle);
            }
            catch (Exception ex)
            {
                // On failure the store is still closed and the controls are restored; the
                // remaining source files are not processed.
                if (personalStorage != null)
                {
                    personalStorage.Dispose();
                    personalStorage = null;
                }
                MessageBox.Show(ex.Message);
                RestoreControls();
            }
        }

        private void UpdateProgress(int processed)
        {
            statusText = folderDisplayName + ResourceStrings.GetString(14993) + processed.ToString();
            // statusText is set on the worker thread and read inside the delegate on the UI
            // thread.
            RunOnUiThread(delegate { statusLabel.Text = statusText; });
        }

        private void ShowWaitIndicator(bool show)
        {
            RunOnUiThread(delegate { UseWaitCursor = show; });
        }

        private void RestoreControls()
        {
            RunOnUiThread(delegate
            {
                UseWaitCursor = false;
                progressBar.Visible = false;
                statusLabel.Text = ResourceStrings.GetString(4925);
                nextButton.Enabled = true;
                convertButton.Enabled = true;
            });
        }

        private void RunOnUiThread(MethodInvoker action)
        {
            // Invoke waits for the UI thread to run the action; when already on the UI thread, the
            // action is called directly.
            if (InvokeRequired)
                Invoke(action);
            else
                action();
        }

        private string BuildFileName(MapiMessage message, MailMessage mail, int index)
        {
            string name = mail.Subject ?? string.Empty;
            // Both the platform's invalid file name characters and a fixed set of path characters
            // become underscores, so the subject Re: Q? becomes Re_ Q_.
            foreach (char invalid in Path.GetInvalidFileNameChars())
                name = name.Replace(invalid, '_');
            foreach (char invalid in "\\/:*?\"<>|")
                name = name.Replace(invalid, '_');
            name = name.Trim();
            // Capped at 60 characters after trimming.
            if (name.Length > 60)
                name = name.Substring(0, 60);
            // A missing or blank subject falls back to the item's index as the name.
            return name.Length > 0 ? name : index.ToString();
        }

        private string GetTimestampSubject(MapiMessage message, MailMessage mail, int count)
        {
            return mail.Date.ToString(ResourceStrings.GetString(30801)) + ResourceStrings.GetString(4922) + BuildFileName(message, mail, count);
        }

        private string BuildCsvRow(MapiMessage message, MailMessage mail, string folderPath)
        {
            StringBuilder attachmentNames = new StringBuilder();
            // Attachment names are joined into one column, with a resource separator between names
            // and none before the first.
            foreach (MapiAttachment attachment in message.Attachments)
            {
                if (attachmentNames.Length > 0)
                    attachmentNames.Append(ResourceStrings.GetString(25865));
                attachmentNames.Append(GetAttachmentName(attachment));
            }
            // Seven columns. The date uses the "u" universal sortable format, and Convert.ToString
            // turns a null sender into an empty string.
            string[] columns = { mail.Date.ToString("u"), Convert.ToString(mail.From), mail.To.ToString(), mail.CC.ToString(), mail.Bcc.ToString(), mail.Subject, attachmentNames.ToString() };
            for (int index = 0; index < columns.Length; index++)
                columns[index] = "\"" + (columns[index] ?? string.Empty).Replace("\"", "\"\"") + "\"";
            return string.Join(",", columns);
        }
    }
}
