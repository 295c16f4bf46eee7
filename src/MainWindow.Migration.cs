using Aspose.Email.Clients.Exchange;
using System;
using System.Linq;
using System.Windows.Forms;
using System.IO;
using System.Security.Cryptography;
using System.Security.Cryptography.X509Certificates;
using System.Text;
using PstReader;
#pragma warning disable 618

namespace PSTConverterWizard
{
    public partial class MainWindow : Form
    {
        #region "Global Variable"
        ExchangeMailboxInfo mailboxInfo;
        ExchangeFolderInfo folderInfo;
        TextBox mailboxTextBox;
        TextBox passwordTextBox;
        CheckBox createFolderCheckBox;
        CheckBox impersonateCheckBox;
        public Aspose.Email.Clients.Exchange.WebService.IEWSClient Client { get; set; }
        System.Net.NetworkCredential credential = null;
        private Microsoft.Identity.Client.IPublicClientApplication publicClientApplication;
        private string serviceUrl;
        private bool attachmentSaved;
        private string outputFolder;

        public string strInstallationPath;
        private string folderName;
        #endregion
        /// <summary>
        /// Appends one line to the report at strInstallationPath + ReportName and creates the file
        /// on first use. The two parts are joined with no separator added. Every failure is
        /// swallowed, so logging can never stop a migration.
        /// </summary>
        private void WriteLogLine(string strErrorDetails)
        {
            try
            {
                string strFilepath = strInstallationPath + ReportName;
                FileInfo errorLogFileInfo = new FileInfo(strFilepath);
                FileStream errorLogFileStream = null;
                if (!errorLogFileInfo.Exists)
                {
                    errorLogFileStream = errorLogFileInfo.Create();
                }
                else
                {
                    errorLogFileStream = new FileStream(strFilepath, FileMode.Append);
                }
                StreamWriter errorLogStreamWriter = new StreamWriter(errorLogFileStream);
                errorLogStreamWriter.WriteLine(strErrorDetails);
                // Closing the writer also flushes and closes the underlying FileStream, which
                // releases the file for the next append.
                errorLogStreamWriter.Close();
            }
            catch
            {
            }
        }
        /// <summary>
        /// Rebuilds the EWS client with a freshly refreshed OAuth token and reloads mailboxInfo for
        /// the signed-in mailbox. Any exception is swallowed, so callers cannot tell whether
        /// reconnection succeeded.
        /// </summary>
        private void ConnectWithOAuth()
        {
            try
            {
                // Dispose is wrapped on its own so that a null or already broken Client does not
                // prevent reconnecting.
                try
                {
                    Client.Dispose();
                }
                catch
                {
                }
                string[] scopes = new string[] { "https://outlook.office365.com/EWS.AccessAsUser.All" };

                // .Result blocks the calling thread until MSAL answers. With no cached account
                // FirstOrDefault gives null and the silent call throws, which lands in the outer
                // catch.
                var accounts = publicClientApplication.GetAccountsAsync().Result;
                // WithForceRefresh(true) skips the cached access token, so every reconnect gets a
                // new one.
                var authResult = publicClientApplication.AcquireTokenSilent(scopes, accounts.FirstOrDefault()).WithForceRefresh(true).ExecuteAsync().Result;
                string accessToken = authResult.AccessToken;

                credential = new Aspose.Email.Clients.OAuthNetworkCredential(accessToken);


                if (credential != null)
                    Client = Aspose.Email.Clients.Exchange.WebService.EWSClient.GetEWSClient(serviceUrl, credential);
                else
                    Client = Aspose.Email.Clients.Exchange.WebService.EWSClient.GetEWSClient(serviceUrl, mailboxTextBox.Text, passwordTextBox.Text);
                // Folder paths passed to this client use '/' as the separator.
                Client.UseSlashAsFolderSeparator = true;
                mailboxInfo = Client.GetMailboxInfo(mailboxTextBox.Text);
            }
            catch
            {
            }
        }
        /// <summary>
        /// Same reconnect as ConnectWithOAuth. For category 11 or 23 it then optionally
        /// impersonates strUserEmail, and finally resolves folderInfo: the mailbox root, or a
        /// found-or-created folder strFinalFolderName under it.
        /// </summary>
        private void ConnectAndEnsureFolder(int nSelectedCategoryIndex, string strUserEmail, ref ExchangeFolderInfo deletedItemsFolderInfo, string strFinalFolderName, string strSelectedMigrationType,
            bool checkMigrationDates, bool WSCheckAccountType, bool WSCheckAsyncType, bool CheckSkipMigratedItems, bool CheckSkipExistingPSTMessages, bool bExtraOption)
        {
            try
            {
                try
                {
                    Client.Dispose();
                }
                catch
                {
                }
                string[] scopes = new string[] { "https://outlook.office365.com/EWS.AccessAsUser.All" };

                var accounts = publicClientApplication.GetAccountsAsync().Result;
                var authResult = publicClientApplication.AcquireTokenSilent(scopes, accounts.FirstOrDefault()).WithForceRefresh(true).ExecuteAsync().Result;
                string accessToken = authResult.AccessToken;

                credential = new Aspose.Email.Clients.OAuthNetworkCredential(accessToken);

                if (credential != null)
                    Client = Aspose.Email.Clients.Exchange.WebService.EWSClient.GetEWSClient(serviceUrl, credential);
                else
                    Client = Aspose.Email.Clients.Exchange.WebService.EWSClient.GetEWSClient(serviceUrl, mailboxTextBox.Text, passwordTextBox.Text);
                Client.UseSlashAsFolderSeparator = true;
                mailboxInfo = Client.GetMailboxInfo(mailboxTextBox.Text);
                if (impersonateCheckBox.Checked)
                {
                    if ((nSelectedCategoryIndex == 11) | (nSelectedCategoryIndex == 23))
                    {
                        // An empty address keeps the signed-in mailbox as the target.
                        if (strUserEmail != "")
                        {
                            try
                            {
                                Client.ImpersonateUser(Aspose.Email.Clients.Exchange.WebService.ItemChoice.SmtpAddress, strUserEmail);
                                mailboxInfo = Client.GetMailboxInfo(strUserEmail);
                            }
                            catch
                            {
                                // Returning here leaves folderInfo untouched, so no folder is
                                // looked up or created in a mailbox other than the one requested.
                                return;
                            }
                        }
                    }
                }

                try
                {
                    string strFilePath = mailboxInfo.RootUri;

                    // Checked means items go straight into the mailbox root; otherwise into a
                    // named subfolder.
                    if (createFolderCheckBox.Checked)
                    {
                        folderInfo = Client.GetFolderInfo(strFilePath);
                    }
                    else
                    {
                        Client.FolderExists(strFilePath, strFinalFolderName, out folderInfo);
                        // A null result means the folder is absent. It is created only then, so an
                        // existing folder is reused rather than duplicated.
                        if (folderInfo == null)
                            folderInfo = Client.CreateFolder(strFilePath, strFinalFolderName);
                    }
                }
                catch
                {
                }
            }
            catch
            {
            }

        }
        /// <summary>
        /// Writes every attachment of message under outputFolder\strTreePath\strMigratedPath. An
        /// existing file of the same name is never overwritten.
        /// </summary>
        private void SaveAttachments(Aspose.Email.Mapi.MapiMessage message, string strMigratedPath, string strTreePath)
        {
            try
            {
                string strAttachmentFileName;
                string strFolderPath = "";
                string strFilePath;

                try
                {
                    // Characters not allowed in Windows names, plus both slashes, become '_' so
                    // the value stays a single folder level, e.g. " Re: a/b? " becomes "Re_ a_b_".
                    // A null value throws here, is caught, and then concatenates as empty.
                    if ((strMigratedPath.Length) > 0)
                    {
                        strMigratedPath = strMigratedPath.Trim();
                        strMigratedPath = strMigratedPath.Replace(':', '_');
                        strMigratedPath = strMigratedPath.Replace('*', '_');
                        strMigratedPath = strMigratedPath.Replace('?', '_');
                        strMigratedPath = strMigratedPath.Replace('>', '_');
                        strMigratedPath = strMigratedPath.Replace('<', '_');
                        strMigratedPath = strMigratedPath.Replace('|', '_');
                        strMigratedPath = strMigratedPath.Replace('\"', '_');
                        strMigratedPath = strMigratedPath.Replace('\\', '_');
                        strMigratedPath = strMigratedPath.Replace('/', '_');
                        strMigratedPath = strMigratedPath.Replace('\t', '_');
                        strMigratedPath = strMigratedPath.Replace('\n', '_');
                    }
                }
                catch
                {
                }
                foreach (Aspose.Email.Mapi.MapiAttachment attachmentItem in message.Attachments)
                {
                    try
                    {
                        // Name preference: LongFileName, then DisplayName, then FileName; empty if
                        // all are null.
                        strAttachmentFileName = string.Empty;
                        if (attachmentItem.LongFileName != null)
                        {
                            strAttachmentFileName = attachmentItem.LongFileName;
                        }
                        else
                        {
                            if (attachmentItem.DisplayName != null)
                                strAttachmentFileName = attachmentItem.DisplayName;
                            else if (attachmentItem.FileName != null)
                                strAttachmentFileName = attachmentItem.FileName;
                        }
                        strFolderPath = outputFolder + "\\" + strTreePath + "\\\\" + strMigratedPath;
                        try
                        {
                            if (!Directory.Exists(strFolderPath))
                            {
                                Directory.CreateDirectory(strFolderPath);
                            }
                        }
                        catch
                        {
                            // If the per-message folder cannot be created, the attachment goes
                            // into a fixed resource-named folder under the same tree path instead.
                            strFolderPath = outputFolder + "\\" + strTreePath + "\\" + ResourceStrings.GetString(30693);
                            if (!Directory.Exists(strFolderPath))
                            {
                                Directory.CreateDirectory(strFolderPath);
                            }
                        }

                        strFilePath = strFolderPath + "\\" + WithoutFolders(strAttachmentFileName);
                        // attachmentSaved is set only when a file was actually written, not when
                        // one was skipped as existing.
                        if (!File.Exists(strFilePath))
                        {
                            attachmentItem.Save(strFilePath);
                            attachmentSaved = true;
                        }
                    }
                    catch
                    {
                    }
                }
            }
            catch
            {
            }
        }

        /// <summary>
        /// Copies the file at strSavePath to a .doc under outputFolder, in one of two
        /// resource-named folders chosen by bIsMapiMessage, then strSubject.
        /// </summary>
        private void ExportMessageFile(string strSubject, string strSavePath, Aspose.Email.Mapi.MapiMessage message, Aspose.Email.MailMessage eMessage, int nMessageTotalCount, bool bIsMapiMessage)
        {
            try
            {
                string strLogType = outputFolder + "\\" + strSubject;
                if (bIsMapiMessage == true)
                {
                    strLogType = outputFolder + "\\" + ResourceStrings.GetString(30693) + "\\" + strSubject;
                }
                else
                {
                    strLogType = outputFolder + "\\" + ResourceStrings.GetString(30716) + "\\" + strSubject;
                }
                // Forward slashes in the subject become nested subfolders, e.g. "Inbox/Sub"
                // becomes "Inbox\Sub".
                strLogType = strLogType.Replace('/', '\\');
                try
                {
                    if (!Directory.Exists(strLogType))
                    {
                        Directory.CreateDirectory(strLogType);
                    }
                }
                catch
                {
                }
                string strTimestampSubject = GetTimestampSubject(message, eMessage, nMessageTotalCount);
                string strfileDocPath = strLogType + "\\" + strTimestampSubject + ".doc";
                // File.Copy never overwrites. On any failure the name is retried with the count
                // appended, then with the count alone. For subject "X" and count 7 the names are
                // "X.doc", "X_7.doc", "_7.doc". If all three fail, the outer catch drops the
                // export silently.
                try
                {
                    System.IO.File.Copy(strSavePath, strfileDocPath);
                }
                catch
                {
                    try
                    {
                        strfileDocPath = strLogType + "\\" + strTimestampSubject + "_" + nMessageTotalCount + ".doc";
                        System.IO.File.Copy(strSavePath, strfileDocPath);
                    }
                    catch
                    {
                        strfileDocPath = strLogType + "\\" + "_" + nMessageTotalCount + ".doc";
                        System.IO.File.Copy(strSavePath, strfileDocPath);
                    }

                }
            }
            catch
            {
            }

        }

    }
}
