namespace PSTConverterWizard
{
    public partial class MainWindow : System.Windows.Forms.Form
    {
        /// <summary>
        /// Uploads every file in srcMboxFiles to an IMAP server with one connection per file:
        /// Chilkat when its checkbox is ticked, otherwise Aspose (imapProvider 0) or MailBee. A
        /// failure on any file shows a message, restores controls and returns, skipping the
        /// remaining files and the completion summary; abortRequested instead breaks out and still
        /// shows the summary.
        /// </summary>
        private void SyncMailboxesViaImap()
        {
            try
            {
                for (int fileIndex = 0; fileIndex < srcMboxFiles.Count; fileIndex++)
                {
                    try
                    {
                        if (useChilkatCheckBox.Checked)
                        {
                            Chilkat.Imap imap;
                            System.Windows.Forms.MessageBoxButtons messageBoxButtons;
                            try
                            {
                                imap = new Chilkat.Imap();
                                // A failed unlock ends the whole run, not just this file.
                                bool unlocked = imap.UnlockComponent(PstReader.ResourceStrings.GetString(19531));
                                if (!unlocked)
                                {
                                    messageBoxButtons = System.Windows.Forms.MessageBoxButtons.OK;
                                    System.Windows.Forms.MessageBox.Show(PstReader.ResourceStrings.GetString(19586), applicationTitle, messageBoxButtons, System.Windows.Forms.MessageBoxIcon.Hand);
                                    RestoreControls();
                                    return;
                                }
                            }
                            catch
                            {
                                messageBoxButtons = System.Windows.Forms.MessageBoxButtons.OK;
                                System.Windows.Forms.MessageBox.Show(PstReader.ResourceStrings.GetString(19586), applicationTitle, messageBoxButtons, System.Windows.Forms.MessageBoxIcon.Hand);
                                RestoreControls();
                                return;
                            }
                            // Chilkat connections always use SSL on serverPort.
                            imap.Ssl = true;
                            imap.Port = serverPort;
                            bool connected = imap.Connect(serverHost);
                            bool success = true;
                            if (connected)
                            {
                                success = imap.Login(loginUser, loginPassword);
                                if (success)
                                {
                                    // Abort is checked only after a successful login, so the open
                                    // session is closed before leaving the loop.
                                    if (abortRequested)
                                    {
                                        imap.Disconnect();
                                        break;
                                    }
                                    string fileName = string.Empty;
                                    int slashIndex = srcMboxFiles[fileIndex].LastIndexOf('\\');
                                    if (slashIndex != -1)
                                    {
                                        fileName = srcMboxFiles[fileIndex].Substring(slashIndex + 1);
                                    }
                                    string targetFolder = destinationTextBox.Text;
                                    try
                                    {
                                        // Mode 28 writes directly into the destination folder;
                                        // other modes create a subfolder named after the mbox
                                        // file.
                                        if (operationMode != 28)
                                        {
                                            targetFolder = targetFolder + PstReader.ResourceStrings.GetString(18736) + fileName;
                                            success = imap.CreateMailbox(targetFolder);
                                            // When the server refuses the folder at that level, a
                                            // parent made of string 21515 plus the destination is
                                            // created and the file's folder goes under it with
                                            // separator 21619. useSubfolders stays set, so every
                                            // later file in the non-Chilkat path also uses
                                            // separator 21619.
                                            if (!success)
                                            {
                                                targetFolder = PstReader.ResourceStrings.GetString(21515) + destinationTextBox.Text;
                                                success = imap.CreateMailbox(targetFolder);
                                                if (success)
                                                {
                                                    RecordCreatedFolder(targetFolder);
                                                    useSubfolders = true;
                                                    targetFolder = targetFolder + PstReader.ResourceStrings.GetString(21619) + fileName;
                                                    success = imap.CreateMailbox(targetFolder);
                                                }
                                            }
                                        }
                                    }
                                    catch
                                    {
                                    }
                                    // success holds the result of the last CreateMailbox that
                                    // returned; an exception above leaves that value unchanged.
                                    if (success)
                                    {
                                        // The session is published in chilkatImap and handed to
                                        // ReadFolderStructure, which does the upload for this
                                        // file.
                                        chilkatImap = imap;
                                        currentMboxPath = srcMboxFiles[fileIndex];
                                        ReadFolderStructure(21, null, targetFolder, srcMboxFiles[fileIndex], "", folderInfo, null, imap, null);
                                        try
                                        {
                                            imap.Disconnect();
                                        }
                                        catch
                                        {
                                        }
                                    }
                                    else
                                    {
                                        messageBoxButtons = System.Windows.Forms.MessageBoxButtons.OK;
                                        // The failure message depends on operationMode, and mode
                                        // 23 also starts a process from string 21097; other modes
                                        // get no message here before the run ends.
                                        if (operationMode == 21 || operationMode == 27)
                                        {
                                            System.Windows.Forms.MessageBox.Show(PstReader.ResourceStrings.GetString(20151), applicationTitle, messageBoxButtons, System.Windows.Forms.MessageBoxIcon.Exclamation);
                                        }
                                        else if (operationMode == 23)
                                        {
                                            System.Windows.Forms.MessageBox.Show(PstReader.ResourceStrings.GetString(20591), applicationTitle, messageBoxButtons, System.Windows.Forms.MessageBoxIcon.Exclamation);
                                            System.Diagnostics.Process.Start(PstReader.ResourceStrings.GetString(21097));
                                        }
                                        else if (operationMode == 28 || operationMode == 29 || operationMode == 30)
                                        {
                                            System.Windows.Forms.MessageBox.Show(PstReader.ResourceStrings.GetString(21218), applicationTitle, messageBoxButtons, System.Windows.Forms.MessageBoxIcon.Exclamation);
                                        }
                                        imap.Disconnect();
                                        RestoreControls();
                                        return;
                                    }
                                }
                            }
                            // Only a failed connect or login arrives here with a false flag; a
                            // completed upload passes through.
                            if (!connected || !success)
                            {
                                imap.Disconnect();
                                System.Windows.Forms.MessageBox.Show(PstReader.ResourceStrings.GetString(18856), applicationTitle, System.Windows.Forms.MessageBoxButtons.OK, System.Windows.Forms.MessageBoxIcon.Exclamation);
                                RestoreControls();
                                return;
                            }
                        }
                        else
                        {
                            string targetFolder = destinationTextBox.Text;
                            Aspose.Email.Clients.Imap.ImapClient imapClient = null;
                            MailBee.ImapMail.Imap mailBee = new MailBee.ImapMail.Imap();
                            // In this path abort is checked before any connection is opened.
                            if (abortRequested)
                            {
                                break;
                            }
                            string fileName = string.Empty;
                            int slashIndex = srcMboxFiles[fileIndex].LastIndexOf('\\');
                            if (slashIndex != -1)
                            {
                                fileName = srcMboxFiles[fileIndex].Substring(slashIndex + 1);
                            }
                            if (imapProvider == 0)
                            {
                                // Timeout is in milliseconds, so 400000 is 400 seconds. The folder
                                // is created only when ExistFolder reports it missing, so a
                                // repeated run into the same destination reuses it.
                                imapClient = new Aspose.Email.Clients.Imap.ImapClient(serverHost, serverPort, loginUser, loginPassword);
                                imapClient.Timeout = 400000;
                                try
                                {
                                    if (operationMode != 28)
                                    {
                                        if (useSubfolders)
                                        {
                                            targetFolder = targetFolder + PstReader.ResourceStrings.GetString(21619) + fileName;
                                        }
                                        else
                                        {
                                            targetFolder = targetFolder + PstReader.ResourceStrings.GetString(18736) + fileName;
                                        }
                                    }
                                    if (!imapClient.ExistFolder(targetFolder))
                                    {
                                        imapClient.CreateFolder(targetFolder);
                                    }
                                }
                                catch (System.Exception ex)
                                {
                                    // A folder error ends the whole run after the client is
                                    // released.
                                    imapClient.Dispose();
                                    System.Windows.Forms.MessageBox.Show(ex.Message);
                                    RestoreControls();
                                    return;
                                }
                                asposeImapClient = imapClient;
                            }
                            else
                            {
                                try
                                {
                                    mailBee = new MailBee.ImapMail.Imap();
                                    if (mailBee.Connect(serverHost, serverPort))
                                    {
                                        if (mailBee.Login(loginUser, loginPassword))
                                        {
                                            if (operationMode != 28)
                                            {
                                                if (useSubfolders)
                                                {
                                                    targetFolder = targetFolder + PstReader.ResourceStrings.GetString(21619) + fileName;
                                                }
                                                else
                                                {
                                                    targetFolder = targetFolder + PstReader.ResourceStrings.GetString(18736) + fileName;
                                                }
                                            }
                                            // DownloadFolders is given targetFolder as the
                                            // pattern, so an empty result means the folder does
                                            // not exist yet.
                                            MailBee.ImapMail.FolderCollection folderCollection = mailBee.DownloadFolders(false, (string)null, targetFolder);
                                            if (folderCollection.Count == 0)
                                            {
                                                mailBee.CreateFolder(targetFolder);
                                            }
                                            mailBeeImap = mailBee;
                                            try
                                            {
                                                if (loggingEnabled)
                                                {
                                                    mailBee.Log.Enabled = true;
                                                    mailBee.Log.Filename = strInstallationPath + PstReader.ResourceStrings.GetString(22538);
                                                    // The log file is capped at 5242880 bytes (5 × 1024
                                                    // × 1024). Failures while setting up logging are
                                                    // ignored.
                                                    mailBee.Log.MaxSize = 5242880;
                                                }
                                            }
                                            catch
                                            {
                                            }
                                        }
                                    }
                                }
                                catch
                                {
                                }
                                // The client is taken (mailBeeImap) only once its connect, login and folder step have succeeded.
                                if (mailBeeImap != mailBee)
                                {
                                    System.Windows.Forms.MessageBox.Show(PstReader.ResourceStrings.GetString(18856), applicationTitle, System.Windows.Forms.MessageBoxButtons.OK, System.Windows.Forms.MessageBoxIcon.Exclamation);
                                    RestoreControls();
                                    return;
                                }
                            }
                            currentMboxPath = srcMboxFiles[fileIndex];
                            // imapClient is null in the MailBee path, and ReadFolderStructure
                            // works with whichever client was set up.
                            ReadFolderStructure(21, null, targetFolder, srcMboxFiles[fileIndex], "", folderInfo, imapClient, null, mailBee);
                            try
                            {
                                // The per-file connection is closed after its upload, and close
                                // errors are ignored.
                                if (imapProvider == 0)
                                {
                                    imapClient.Dispose();
                                }
                                else
                                {
                                    mailBee.Disconnect();
                                }
                            }
                            catch
                            {
                            }
                        }
                    }
                    catch (System.Exception ex)
                    {
                        System.Windows.Forms.MessageBox.Show(ex.Message);
                        RestoreControls();
                        return;
                    }
                }
                // The summary starts with a line chosen by abortRequested and gets a suffix with
                // the trimmed destination only for modes 21, 23, 27, 28, 29 and 30.
                string message;
                if (abortRequested)
                {
                    message = PstReader.ResourceStrings.GetString(21949);
                }
                else
                {
                    message = PstReader.ResourceStrings.GetString(21988);
                }
                string destination = destinationTextBox.Text.Trim();
                if (operationMode == 21)
                {
                    message += string.Concat(PstReader.ResourceStrings.GetString(22555), destination);
                }
                else if (operationMode == 27)
                {
                    message += string.Concat(PstReader.ResourceStrings.GetString(22687), destination);
                }
                else if (operationMode == 23)
                {
                    message += string.Concat(PstReader.ResourceStrings.GetString(22823), destination);
                }
                else if (operationMode == 28)
                {
                    message += string.Concat(PstReader.ResourceStrings.GetString(22955), destination);
                }
                else if (operationMode == 29)
                {
                    message += string.Concat(PstReader.ResourceStrings.GetString(23095), destination);
                }
                else if (operationMode == 30)
                {
                    message += string.Concat(PstReader.ResourceStrings.GetString(23247), destination);
                }
                try
                {
                    // The log uses the same mode table; for any other mode an empty line is
                    // written. Log failures do not stop the summary.
                    string logLine = string.Empty;
                    if (operationMode == 21)
                    {
                        logLine = PstReader.ResourceStrings.GetString(23366) + destination;
                    }
                    else if (operationMode == 27)
                    {
                        logLine = PstReader.ResourceStrings.GetString(23397) + destination;
                    }
                    else if (operationMode == 23)
                    {
                        logLine = PstReader.ResourceStrings.GetString(23432) + destination;
                    }
                    else if (operationMode == 28)
                    {
                        logLine = PstReader.ResourceStrings.GetString(23463) + destination;
                    }
                    else if (operationMode == 29)
                    {
                        logLine = PstReader.ResourceStrings.GetString(23502) + destination;
                    }
                    else if (operationMode == 30)
                    {
                        logLine = PstReader.ResourceStrings.GetString(23553) + destination;
                    }
                    WriteLogLine(logLine);
                    if (abortRequested)
                    {
                        WriteLogLine(PstReader.ResourceStrings.GetString(22163));
                    }
                    else
                    {
                        WriteLogLine(PstReader.ResourceStrings.GetString(22218));
                    }
                }
                catch
                {
                }
                // Controls are restored before the blocking message boxes so the window is usable
                // again while they are open.
                RestoreControls();
                MainWindow.TopMostMessageBox.Show(message, applicationTitle);
                if (showSummary)
                {
                    message = PstReader.ResourceStrings.GetString(22303);
                    MainWindow.TopMostMessageBox.Show(message, applicationTitle);
                }
                // The report is opened with the program named by string 22513 only if the run left
                // one behind.
                string reportPath = strInstallationPath + ReportName;
                if (System.IO.File.Exists(reportPath))
                {
                    System.Diagnostics.Process.Start(PstReader.ResourceStrings.GetString(22513), reportPath);
                }
            }
            catch (System.Exception ex)
            {
                System.Windows.Forms.MessageBox.Show(ex.Message);
                RestoreControls();
            }
        }

        /// <summary>
        /// Writes each mbox file to Exchange through the connected EWS Client, into a folder named
        /// destination plus string 18736 plus the file name under the mailbox root. With
        /// impersonation each file goes to the mailbox mapped to its name. An exception for one
        /// file stops the run without the summary, while failures in the impersonation steps skip
        /// only that file.
        /// </summary>
        private void ExportToExchange()
        {
            try
            {
                string lastMailbox = string.Empty;
                for (int fileIndex = 0; fileIndex < srcMboxFiles.Count; fileIndex++)
                {
                    try
                    {
                        if (abortRequested)
                        {
                            break;
                        }
                        string fileName = string.Empty;
                        int slashIndex = srcMboxFiles[fileIndex].LastIndexOf('\\');
                        // currentFileName changes only when the path contains a backslash;
                        // otherwise it keeps the previous file's name and fileName stays empty.
                        if (slashIndex != -1)
                        {
                            fileName = srcMboxFiles[fileIndex].Substring(slashIndex + 1);
                            currentFileName = fileName;
                        }
                        string targetFolder = destinationTextBox.Text + PstReader.ResourceStrings.GetString(18736) + fileName;
                        lastTargetFolder = targetFolder;
                        currentFolderName = targetFolder;
                        if (!impersonateCheckBox.Checked)
                        {
                            string rootUri = mailboxInfo.RootUri;
                            // With createFolderCheckBox ticked, items go into the mailbox root
                            // folder and targetFolder is not created.
                            if (createFolderCheckBox.Checked)
                            {
                                folderInfo = Client.GetFolderInfo(rootUri);
                            }
                            else
                            {
                                // A null folderInfo after FolderExists means the folder is
                                // missing, so it is created.
                                Client.FolderExists(rootUri, targetFolder, out folderInfo);
                                if (folderInfo == null)
                                {
                                    folderInfo = Client.CreateFolder(rootUri, targetFolder);
                                }
                            }
                        }
                        else if (impersonateCheckBox.Checked)
                        {
                            try
                            {
                                string mailbox = string.Empty;
                                string sourceName = srcMboxFiles[fileIndex];
                                int nameIndex = sourceName.LastIndexOf('\\');
                                if (nameIndex != -1)
                                {
                                    sourceName = sourceName.Substring(nameIndex + 1);
                                }
                                // A key matches when the file name starts with it or it starts
                                // with the file name, ignoring case; the first match in
                                // mailboxKeys order wins, and the cellValues entry at the same
                                // index is the target mailbox. File "sales.mbox" matches key
                                // "sales". When the first test fails and the key is shorter than
                                // the file name, the second test throws and the catch moves on to
                                // the next key.
                                for (int keyIndex = 0; keyIndex < mailboxKeys.Count; keyIndex++)
                                {
                                    try
                                    {
                                        if (sourceName.IndexOf(mailboxKeys[keyIndex], 0, sourceName.Length, System.StringComparison.OrdinalIgnoreCase) == 0 || mailboxKeys[keyIndex].IndexOf(sourceName, 0, sourceName.Length, System.StringComparison.OrdinalIgnoreCase) == 0)
                                        {
                                            mailbox = cellValues[keyIndex];
                                            break;
                                        }
                                    }
                                    catch
                                    {
                                    }
                                }
                                // With no matching key mailbox stays empty. A file whose mailbox
                                // equals string 5445 is skipped.
                                if (mailbox != PstReader.ResourceStrings.GetString(5445))
                                {
                                    try
                                    {
                                        try
                                        {
                                            Client.ImpersonateUser(Aspose.Email.Clients.Exchange.WebService.ItemChoice.SmtpAddress, mailbox);
                                            impersonatedUser = mailbox;
                                        }
                                        catch (System.Exception ex)
                                        {
                                            // Two error texts, the second only in mode 24, lead to
                                            // a fresh OAuth connection before the single retry;
                                            // any other error waits 5 seconds first. A second
                                            // failure skips the file.
                                            if (ex.Message.IndexOf(PstReader.ResourceStrings.GetString(23582), 0) != -1 || (ex.Message.IndexOf(PstReader.ResourceStrings.GetString(23661), 0) != -1 && operationMode == 24))
                                            {
                                                ConnectWithOAuth();
                                            }
                                            else
                                            {
                                                System.Threading.Thread.Sleep(5000);
                                            }
                                            Client.ImpersonateUser(Aspose.Email.Clients.Exchange.WebService.ItemChoice.SmtpAddress, mailbox);
                                            impersonatedUser = mailbox;
                                        }
                                        // mailboxInfo is refreshed for the impersonated user, so
                                        // RootUri below points into that mailbox.
                                        mailboxInfo = Client.GetMailboxInfo(mailbox);
                                        string currentMailbox = mailbox;
                                        // Source and mailbox are logged only when the mailbox
                                        // differs from the previous file's, so consecutive files
                                        // for one mailbox are logged once.
                                        if (currentMailbox != lastMailbox)
                                        {
                                            if (currentMailbox.Length > 0)
                                            {
                                                try
                                                {
                                                    string logLine = PstReader.ResourceStrings.GetString(23668) + PstReader.ResourceStrings.GetString(14993) + sourceName;
                                                    WriteLogLine(logLine);
                                                    logLine = PstReader.ResourceStrings.GetString(23695) + PstReader.ResourceStrings.GetString(14993) + currentMailbox;
                                                    WriteLogLine(logLine);
                                                }
                                                catch
                                                {
                                                }
                                            }
                                            lastMailbox = currentMailbox;
                                        }
                                    }
                                    catch
                                    {
                                        continue;
                                    }
                                }
                                else
                                {
                                    continue;
                                }
                                string rootUri = mailboxInfo.RootUri;
                                if (createFolderCheckBox.Checked)
                                {
                                    folderInfo = Client.GetFolderInfo(rootUri);
                                }
                                else
                                {
                                    Client.FolderExists(rootUri, targetFolder, out folderInfo);
                                    if (folderInfo == null)
                                    {
                                        folderInfo = Client.CreateFolder(rootUri, targetFolder);
                                    }
                                }
                            }
                            catch
                            {
                                continue;
                            }
                        }
                        currentMboxPath = srcMboxFiles[fileIndex];
                        ReadFolderStructure(11, null, "", srcMboxFiles[fileIndex], "", folderInfo, null, null, null);
                    }
                    catch (System.Exception ex)
                    {
                        System.Windows.Forms.MessageBox.Show(ex.Message);
                        RestoreControls();
                        return;
                    }
                }
                // personalStorage is released once, after all files.
                if (personalStorage != null)
                {
                    personalStorage.Dispose();
                }
                string message;
                if (abortRequested)
                {
                    message = PstReader.ResourceStrings.GetString(21949);
                }
                else
                {
                    message = PstReader.ResourceStrings.GetString(21988);
                }
                string destination = destinationTextBox.Text.Trim();
                // With createFolderCheckBox ticked nothing was created under the destination, so
                // the message and the log name no destination.
                if (createFolderCheckBox.Checked)
                {
                    destination = string.Empty;
                }
                message += string.Concat(PstReader.ResourceStrings.GetString(23736), destination);
                try
                {
                    string logLine = PstReader.ResourceStrings.GetString(23878) + destination;
                    WriteLogLine(logLine);
                    if (abortRequested)
                    {
                        WriteLogLine(PstReader.ResourceStrings.GetString(22163));
                    }
                    else
                    {
                        WriteLogLine(PstReader.ResourceStrings.GetString(22218));
                    }
                }
                catch
                {
                }
                RestoreControls();
                MainWindow.TopMostMessageBox.Show(message, applicationTitle);
                if (showSummary)
                {
                    message = PstReader.ResourceStrings.GetString(22303);
                    MainWindow.TopMostMessageBox.Show(message, applicationTitle);
                }
                string reportPath = strInstallationPath + ReportName;
                if (System.IO.File.Exists(reportPath))
                {
                    System.Diagnostics.Process.Start(PstReader.ResourceStrings.GetString(22513), reportPath);
                }
            }
            catch (System.Exception ex)
            {
                System.Windows.Forms.MessageBox.Show(ex.Message);
                RestoreControls();
            }
        }
    }
}
