/*
 * Builds the folder and address tree and opens the Exchange Web Services connection for the wizard
 * form. AddPathToTree turns a slash-separated path into nested tree nodes and always does the tree
 * work on the form's thread. ReadMboxAddresses reads an mbox file message by message, re-reads the
 * first bytes of each message from the same stream, and turns comma-separated values found after a
 * marker string into child nodes through AddAddressNode. While it reads, it keeps the scanned node
 * in nodeCache. ConnectMailboxesStateMachine validates the input, gets either an interactive token
 * or a user-name credential, tries a fixed list of service URLs in order, and then either lists
 * mailboxes or starts the migration run.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.Drawing;
using System.IO;
using System.Net;
using System.Net.Security;
using System.Runtime.CompilerServices;
using System.Runtime.InteropServices;
using System.Security.Cryptography.X509Certificates;
using System.Text;
using System.Windows.Forms;

using Aspose.Email.Clients;
using Aspose.Email.Clients.Exchange.WebService;
using Aspose.Email.Storage.Mbox;
using Microsoft.Identity.Client;

using PstReader;

namespace PSTConverterWizard
{
    public partial class MainWindow : Form
    {
        /// <summary>
        /// Delegate signatures declared for the form; AddPathToTree uses its own
        /// Action&lt;TreeNode, string&gt; for its cross-thread call rather than any of these.
        /// </summary>
        public delegate void Add(TreeNode treeNodes, string strSource, int iImage, int yImage);

        public delegate void _FillTree();

        private delegate void PathCallback(string strPath);

        private delegate void TotalCallback(int Total);

        private delegate void NoArgHandler();

        private delegate void SimpleNotifier();

        private delegate void ScreenHandler(int iScreenNo);

        private delegate void CompletionHandler();

        private delegate void CountHandler(int Total);

        private delegate void UpdateHandler();

        private delegate void RefreshTreeDelegate();

        private delegate void ProgressTotalHandler(int Total);

        private delegate void VisibilityHandler(bool blShow);

        /// <summary>
        /// Recursive: takes the text before the first '/' as a child key under parentNode, creating
        /// that child if it is missing, then recurses on the rest. The last segment becomes a leaf
        /// unless its key already exists. For "Inbox/Work/Q1" under root, the method creates or
        /// reuses Inbox, then Work, then adds Q1. An empty path adds a node with an empty key.
        /// </summary>
        private void AddPathToTree(TreeNode parentNode, string path)
        {
            // When called off the form's thread, the else branch re-enters through Invoke, so
            // every node change happens on the thread that owns folderTree.
            if (!this.folderTree.InvokeRequired)
            {
                string fullPath = path;
                // Any exception is swallowed, which can leave the tree only partly built for this
                // path.
                try
                {
                    while (true)
                    {
                        int separatorIndex = path.IndexOf('/');
                        if (separatorIndex != -1)
                        {
                            string folderName = path.Substring(0, separatorIndex);
                            path = path.Remove(0, separatorIndex + 1);
                            // TreeNodeCollection key lookups ignore case, so "Inbox" and "inbox"
                            // resolve to the same existing node. 19 and 20 are the image and
                            // selected-image indices used for both folders and leaves.
                            if (!parentNode.Nodes.ContainsKey(folderName))
                            {
                                TreeNode folderNode = parentNode.Nodes.Add(folderName, folderName, 19, 20);
                                AddPathToTree(folderNode, path);
                                break;
                            }
                            int nodeIndex = parentNode.Nodes.IndexOfKey(folderName);
                            if (nodeIndex != -1)
                            {
                                AddPathToTree(parentNode.Nodes[nodeIndex], path);
                                break;
                            }
                            // Only reached if ContainsKey reports the key but IndexOfKey returns
                            // -1. The loop then goes on with the shortened path under the same
                            // parent, dropping that segment.
                            continue;
                        }
                        if (!parentNode.Nodes.ContainsKey(path))
                        {
                            parentNode.Nodes.Add(path, path, 19, 20);
                        }
                        break;
                    }
                }
                catch
                {
                }
            }
            else
            {
                // Invoke blocks until the form's thread has run the call. On that thread
                // InvokeRequired is false, so the first branch does the work.
                Action<TreeNode, string> method = AddPathToTree;
                this.Invoke(method, parentNode, path);
            }
        }

        /// <summary>
        /// Returns true if the first bytes of any message contain the marker from resource 36629.
        /// With checkOnly it stops at the first match, adds no nodes and leaves nodeCache alone.
        /// Otherwise it adds address nodes under node and keeps node in nodeCache while the scan
        /// runs. Every failure path returns false instead of throwing.
        /// </summary>
        private bool ReadMboxAddresses(TreeNode node, string filePath, bool checkOnly)
        {
            bool result;
            // The outer try catches anything thrown by RestoreScanControls inside the inner
            // handler, so even that failure becomes a false result.
            try
            {
                try
                {
                    bool found = false;
                    long lastPosition = 0L;
                    int messageCount = 0;
                    string fileName = string.Empty;
                    int slashIndex = filePath.LastIndexOf('\\');
                    if (slashIndex != -1)
                    {
                        fileName = filePath.Substring(slashIndex + 1);
                    }
                    // A directory path skips all reading and returns false, because found is still
                    // false.
                    FileAttributes attributes = File.GetAttributes(filePath);
                    if ((attributes & FileAttributes.Directory) != FileAttributes.Directory)
                    {
                        // Both readers wrap the same FileStream. The mbox reader moves Position
                        // forward as it parses, and the BinaryReader re-reads raw bytes from
                        // behind that position.
                        FileStream fileStream = new FileStream(filePath, FileMode.Open, FileAccess.Read);
                        BinaryReader binaryReader = new BinaryReader(fileStream);
                        MboxrdStorageReader mboxReader = new MboxrdStorageReader(fileStream, false);
                        // The first message is parsed before the loop. Its end position marks the
                        // first byte range inspected.
                        Aspose.Email.MailMessage mailMessage = mboxReader.ReadNextMessage();
                        if (!checkOnly)
                        {
                            bool listed = false;
                            // nodeCache is compared by reference, so the same TreeNode is never
                            // listed twice.
                            for (int index = 0; index < this.nodeCache.Count; index++)
                            {
                                if (node == this.nodeCache[index])
                                {
                                    listed = true;
                                    break;
                                }
                            }
                            if (!listed)
                            {
                                this.nodeCache.Add(node);
                            }
                        }
                        while (mailMessage != null)
                        {
                            // Once confirmed is true the scan stops. The cleanup below then leaves
                            // node in nodeCache.
                            if (this.confirmed)
                            {
                                break;
                            }
                            try
                            {
                                byte[] buffer = null;
                                // The bytes between the previous and the current stream position
                                // are read back, capped at 1000. Example: lastPosition 0 and
                                // Position 4500 gives length 1000, so bytes 0 to 999 are read and
                                // the stream seeks back to 4500.
                                long position = fileStream.Position;
                                fileStream.Seek(lastPosition, SeekOrigin.Begin);
                                int length = (int)(position - lastPosition);
                                if (length > 1000)
                                {
                                    length = 1000;
                                }
                                buffer = binaryReader.ReadBytes(length);
                                // Restoring Position is required: otherwise the next
                                // ReadNextMessage would start in the middle of the bytes just
                                // re-read.
                                fileStream.Seek(position, SeekOrigin.Begin);
                                lastPosition = position;
                                if (buffer != null)
                                {
                                    try
                                    {
                                        // Decoded as UTF-8. The 1000-byte cap can cut a multi-byte
                                        // character, which decodes as a replacement character
                                        // rather than failing.
                                        string header = Encoding.UTF8.GetString(buffer);
                                        if (header.IndexOf(ResourceStrings.GetString(36629), 0) != -1)
                                        {
                                            found = true;
                                            // A check-only call needs just one hit. It breaks out
                                            // and returns true without adding nodes.
                                            if (checkOnly)
                                            {
                                                break;
                                            }
                                            // The value runs from the marker to the next
                                            // occurrence of the resource 31307 string. With no
                                            // terminator after the marker, nothing is added for
                                            // this message, but found stays true.
                                            int start = header.IndexOf(ResourceStrings.GetString(36629), 0);
                                            int end = header.IndexOf(ResourceStrings.GetString(31307), start);
                                            if (end != -1)
                                            {
                                                string addresses = header.Substring(start, end - start);
                                                // One following segment is joined on when it
                                                // contains the resource 36660 or 34446 string. Those
                                                // markers and the terminator are stripped first, so
                                                // only one continuation line is ever merged.
                                                int nextEnd = header.IndexOf(ResourceStrings.GetString(31307), end + 1);
                                                string continuation = string.Empty;
                                                if (nextEnd != -1)
                                                {
                                                    continuation = header.Substring(end, nextEnd - end);
                                                    if (continuation.IndexOf(ResourceStrings.GetString(36660), 0) >= 0)
                                                    {
                                                        continuation = continuation.Replace(ResourceStrings.GetString(36660), "");
                                                        continuation = continuation.Replace(ResourceStrings.GetString(31307), "");
                                                        addresses += continuation;
                                                    }
                                                    else if (continuation.IndexOf(ResourceStrings.GetString(34446), 0) >= 0)
                                                    {
                                                        continuation = continuation.Replace(ResourceStrings.GetString(34446), "");
                                                        continuation = continuation.Replace(ResourceStrings.GetString(31307), "");
                                                        addresses += continuation;
                                                    }
                                                }
                                                // The marker and three other resource strings are
                                                // removed. The result is trimmed and then passed by
                                                // reference to NormalizeContentString, whose result
                                                // is what gets split.
                                                addresses = addresses.Replace(ResourceStrings.GetString(36629), "");
                                                addresses = addresses.Replace(ResourceStrings.GetString(36683), "");
                                                addresses = addresses.Replace(ResourceStrings.GetString(36704), "");
                                                addresses = addresses.Replace(ResourceStrings.GetString(36719), "");
                                                addresses = addresses.Trim();
                                                NormalizeContentString(ref addresses);
                                                // Splits on commas and hands each piece to
                                                // AddAddressNode. "a@x, b@y" yields "a@x" and " b@y"
                                                // (the leading space stays, because trimming
                                                // happened before the split). A trailing comma also
                                                // yields a final empty piece.
                                                while (true)
                                                {
                                                    int commaIndex = addresses.IndexOf(',', 0);
                                                    if (commaIndex == -1)
                                                    {
                                                        this.AddAddressNode(addresses, node);
                                                        break;
                                                    }
                                                    string address = addresses.Substring(0, commaIndex);
                                                    addresses = addresses.Remove(0, commaIndex + 1);
                                                    this.AddAddressNode(address, node);
                                                }
                                            }
                                        }
                                        else if (messageCount == 0)
                                        {
                                            fileStream.Close();
                                            mboxReader.Dispose();
                                            this.RestoreScanControls();
                                            if (!checkOnly)
                                            {
                                                this.nodeCache.Remove(node);
                                            }
                                            return false;
                                        }
                                    }
                                    catch
                                    {
                                    }
                                }
                                // Counted even when decoding failed, so only the first message can
                                // trigger the early rejection above.
                                messageCount++;
                                try
                                {
                                    // A read that throws is retried once. If the retry also
                                    // throws, the enclosing catch sets mailMessage to null and the
                                    // loop ends.
                                    mailMessage = mboxReader.ReadNextMessage();
                                }
                                catch
                                {
                                    mailMessage = mboxReader.ReadNextMessage();
                                }
                            }
                            catch
                            {
                                mailMessage = null;
                            }
                        }
                        this.RestoreScanControls();
                        fileStream.Close();
                        mboxReader.Dispose();
                        // Unless the scan was confirmed or check-only, node leaves nodeCache once
                        // the file has been read. The cache therefore holds node only during a
                        // scan or after confirmation.
                        if (!this.confirmed && !checkOnly)
                        {
                            for (int index = 0; index < this.nodeCache.Count; index++)
                            {
                                if (node == this.nodeCache[index])
                                {
                                    this.nodeCache.RemoveAt(index);
                                    break;
                                }
                            }
                        }
                    }
                    result = found;
                }
                catch
                {
                    this.RestoreScanControls();
                    result = false;
                }
            }
            catch
            {
                result = false;
            }
            return result;
        }

        /// <summary>
        /// Expects rootNode to have at least one child. Otherwise Nodes[0].Nodes[0] throws
        /// ArgumentOutOfRangeException.
        /// </summary>
        private void AddRootNode()
        {
            this.folderTree.Nodes.Add(this.rootNode);
            this.folderTree.Nodes[0].Expand();
            this.folderTree.Nodes[0].Nodes[0].Expand();
        }

        /// <summary>
        /// Matches the RemoteCertificateValidationCallback signature. It accepts a certificate only
        /// when SslPolicyErrors is None, so a name mismatch, a missing certificate or a chain error
        /// rejects the connection.
        /// </summary>
        private static bool ValidateServerCertificate(object sender, X509Certificate certificate, X509Chain chain, SslPolicyErrors sslPolicyErrors)
        {
            return sslPolicyErrors == SslPolicyErrors.None;
        }

        /// <summary>
        /// Shows a MessageBox owned by a throwaway 1x1 form that has been shown and set TopMost, so
        /// the dialog opens above other windows. The shorter overloads default to an empty title
        /// and an OK button.
        /// </summary>
        public static class TopMostMessageBox
        {
            public static DialogResult Show(string message)
            {
                return TopMostMessageBox.Show(message, string.Empty, MessageBoxButtons.OK);
            }

            public static DialogResult Show(string message, string title)
            {
                return TopMostMessageBox.Show(message, title, MessageBoxButtons.OK);
            }

            public static DialogResult Show(string message, string title, MessageBoxButtons buttons)
            {
                Form form = new Form();
                form.Size = new Size(1, 1);
                form.StartPosition = FormStartPosition.Manual;
                Rectangle virtualScreen = SystemInformation.VirtualScreen;
                // The helper form is placed from the virtual screen's Bottom and Right edges plus
                // 10 pixels. Its only job is to own the dialog.
                form.Location = new Point(virtualScreen.Bottom + 10, virtualScreen.Right + 10);
                form.Show();
                form.Focus();
                form.BringToFront();
                form.TopMost = true;
                // Modal: it blocks until the user answers. Only then is the owner form disposed
                // and the answer returned.
                DialogResult result = MessageBox.Show(form, message, title, buttons);
                form.Dispose();
                return result;
            }
        }

        /// <summary>
        /// Runs the mailbox connection as an async void operation. MoveNext starts from the
        /// beginning when state is not 0. It resumes after the interactive token request when state
        /// is 0, and it sets state to -2 once finished.
        /// </summary>
        [StructLayout(LayoutKind.Auto)]
        private struct ConnectMailboxesStateMachine : IAsyncStateMachine
        {
            /// <summary>
            /// 0 means waiting on the token awaiter, -1 means running, and -2 means done.
            /// </summary>
            public int state;

            /// <summary>
            /// Because this builder is for async void, an exception passed to SetException is
            /// raised on the captured synchronization context; no caller can observe it.
            /// </summary>
            public AsyncVoidMethodBuilder builder;

            public MainWindow owner;

            public NetworkCredential credential;

            /// <summary>
            /// Holds SecurityProtocol as it was on entry. Zero means SystemDefault, and in that
            /// case the setting is not switched to TLS 1.2.
            /// </summary>
            public int previousProtocol;

            public IPublicClientApplication clientApp;

            public string[] scopes;

            public AuthenticationResult authResult;

            public string accessToken;

            public List<string> serverUrls;

            /// <summary>
            /// Keeps the pending token request across the suspension so the resumed MoveNext can
            /// read its result.
            /// </summary>
            private TaskAwaiter<AuthenticationResult> awaiter;

            private object awaiterObject;

            void IAsyncStateMachine.MoveNext()
            {
                try
                {
                    int serverIndex;
                    int currentState = this.state;
                    // Failures outside the inner connect try, such as a failed validation dialog,
                    // show message 18856 and restore the scan controls.
                    try
                    {
                        bool finished = false;
                        // Input is checked only on the first entry, not on resumption. Text that
                        // is only whitespace counts as empty because of Trim. Mode 24 needs only
                        // the mailbox name; every other mode also needs the password.
                        if (currentState != 0)
                        {
                            if (this.owner.operationMode == 24 && this.owner.mailboxTextBox.Text.Trim() == string.Empty)
                            {
                                MessageBox.Show(ResourceStrings.GetString(41691), this.owner.applicationTitle, MessageBoxButtons.OK, MessageBoxIcon.Exclamation);
                                this.owner.RestoreScanControls();
                                finished = true;
                            }
                            else if (this.owner.operationMode != 24 && (this.owner.mailboxTextBox.Text.Trim() == string.Empty || this.owner.passwordTextBox.Text.Trim() == string.Empty))
                            {
                                MessageBox.Show(ResourceStrings.GetString(41744), this.owner.applicationTitle, MessageBoxButtons.OK, MessageBoxIcon.Exclamation);
                                this.owner.RestoreScanControls();
                                finished = true;
                            }
                        }

                        if (!finished)
                        {
                            try
                            {
                                TaskAwaiter<AuthenticationResult> tokenAwaiter = default(TaskAwaiter<AuthenticationResult>);
                                bool tokenRequested = true;
                                if (currentState != 0)
                                {
                                    if (this.owner.impersonateCheckBox.Checked)
                                    {
                                        this.owner.ShowMailboxScreen(0);
                                    }
                                    else
                                    {
                                        this.owner.ShowConnectScreen(-1);
                                    }

                                    this.credential = null;
                                    SecurityProtocolType securityProtocol = ServicePointManager.SecurityProtocol;
                                    this.previousProtocol = (int)securityProtocol;
                                    if (this.previousProtocol != 0)
                                    {
                                        ServicePointManager.SecurityProtocol = SecurityProtocolType.Tls12;
                                    }

                                    // Mode 24 builds an MSAL public client from azureClientId,
                                    // with the redirect URI and tenant taken from resources, and
                                    // requests one scope interactively.
                                    if (this.owner.operationMode == 24)
                                    {
                                        IPublicClientApplication publicClientApplication =
                                            PublicClientApplicationBuilder
                                                .Create(this.owner.azureClientId)
                                                .WithRedirectUri(ResourceStrings.GetString(41819))
                                                .WithAuthority(AzureCloudInstance.AzurePublic,
                                                    ResourceStrings.GetString(41858),
                                                    true)
                                                .Build();
                                        this.clientApp = publicClientApplication;
                                        this.scopes = new string[] { ResourceStrings.GetString(30571) };
                                        tokenAwaiter = this.clientApp.AcquireTokenInteractive(this.scopes).ExecuteAsync().GetAwaiter();
                                        // While sign-in is pending, state 0 and the awaiter are
                                        // stored and the continuation is registered. Because this
                                        // is passed by ref, the builder boxes the struct, and
                                        // later field writes land on that boxed copy.
                                        if (!tokenAwaiter.IsCompleted)
                                        {
                                            this.state = 0;
                                            this.awaiter = tokenAwaiter;
                                            this.builder.AwaitUnsafeOnCompleted<TaskAwaiter<AuthenticationResult>,
                                                ConnectMailboxesStateMachine>(ref tokenAwaiter, ref this);
                                            return;
                                        }
                                    }
                                    else
                                    {
                                        // Other modes skip the token step and build a
                                        // NetworkCredential from the typed user name and password,
                                        // with an empty domain.
                                        tokenRequested = false;
                                        string userName = this.owner.mailboxTextBox.Text;
                                        string password = this.owner.passwordTextBox.Text;
                                        this.credential = new NetworkCredential(userName, password, "");
                                    }
                                }
                                else
                                {
                                    // Resumption path: the saved awaiter is taken back and the
                                    // field cleared, and state returns to -1 before the result is
                                    // read.
                                    tokenAwaiter = this.awaiter;
                                    this.awaiter = default(TaskAwaiter<AuthenticationResult>);
                                    this.state = -1;
                                }

                                if (tokenRequested)
                                {
                                    // A failed or cancelled token request throws here. The handler
                                    // below then shows message 42326 and restores the controls.
                                    AuthenticationResult result = tokenAwaiter.GetResult();
                                    tokenAwaiter = default(TaskAwaiter<AuthenticationResult>);
                                    this.authResult = result;
                                    this.accessToken = this.authResult.AccessToken;
                                    // The token and the client app are stored on the form, so
                                    // later EWS calls in mode 24 use this OAuth credential.
                                    this.owner.credential = new OAuthNetworkCredential(this.accessToken);
                                    this.owner.publicClientApplication = this.clientApp;
                                }

                                // Six candidate service URLs are tried in this order. The first
                                // for which GetEWSClient does not throw becomes Client and is
                                // recorded in serviceUrl. If all of them throw, Client keeps its
                                // earlier value.
                                this.serverUrls = new List<string>();
                                this.serverUrls.Add(ResourceStrings.GetString(36738));
                                this.serverUrls.Add(ResourceStrings.GetString(41871));
                                this.serverUrls.Add(ResourceStrings.GetString(41958));
                                this.serverUrls.Add(ResourceStrings.GetString(42047));
                                this.serverUrls.Add(ResourceStrings.GetString(42148));
                                this.serverUrls.Add(ResourceStrings.GetString(42241));
                                for (serverIndex = 0; serverIndex < this.serverUrls.Count; serverIndex++)
                                {
                                    try
                                    {
                                        if (this.owner.operationMode == 24)
                                        {
                                            this.owner.Client = EWSClient.GetEWSClient(this.serverUrls[serverIndex], this.owner.credential);
                                        }
                                        else
                                        {
                                            this.owner.Client = EWSClient.GetEWSClient(this.serverUrls[serverIndex], this.credential);
                                        }

                                        this.owner.serviceUrl = this.serverUrls[serverIndex];
                                        break;
                                    }
                                    catch
                                    {
                                    }
                                }

                                // Folder paths from the client then use '/', the separator that
                                // AddPathToTree splits on.
                                this.owner.Client.UseSlashAsFolderSeparator = true;
                                this.owner.mailboxInfo = this.owner.Client.GetMailboxInfo(this.owner.mailboxTextBox.Text);
                                if (this.owner.Client == null)
                                {
                                    MessageBox.Show(ResourceStrings.GetString(42326), this.owner.applicationTitle, MessageBoxButtons.OK, MessageBoxIcon.Exclamation);
                                    this.owner.RestoreScanControls();
                                    finished = true;
                                }
                                else
                                {
                                    this.owner.connectedMailbox = this.owner.mailboxInfo;
                                    // With impersonation, a successful mailbox listing shows
                                    // screen 1 and ends here without starting the migration. If
                                    // GetMailboxes throws, the code falls through to
                                    // StartMigrationRun.
                                    if (this.owner.impersonateCheckBox.Checked)
                                    {
                                        try
                                        {
                                            this.owner.availableMailboxes = this.owner.Client.GetMailboxes();
                                            this.owner.mailboxesLoaded = true;
                                            this.owner.ShowMailboxScreen(1);
                                            finished = true;
                                        }
                                        catch
                                        {
                                        }
                                    }
                                    else
                                    {
                                        this.owner.mailboxesLoaded = false;
                                    }
                                }
                            }
                            catch
                            {
                                MessageBox.Show(ResourceStrings.GetString(42326), this.owner.applicationTitle, MessageBoxButtons.OK, MessageBoxIcon.Exclamation);
                                this.owner.RestoreScanControls();
                                finished = true;
                            }

                            if (!finished)
                            {
                                // Reached only when validation, connection and the impersonation
                                // listing have not ended the run.
                                this.owner.StartMigrationRun();
                            }
                        }
                    }
                    catch (Exception)
                    {
                        MessageBox.Show(ResourceStrings.GetString(18856), this.owner.applicationTitle, MessageBoxButtons.OK, MessageBoxIcon.Exclamation);
                        this.owner.RestoreScanControls();
                    }
                }
                catch (Exception exception)
                {
                    // Anything that escapes the handlers above, for example a failure in
                    // RestoreScanControls, is handed to the builder after the machine is marked
                    // done.
                    this.state = -2;
                    this.builder.SetException(exception);
                    return;
                }

                this.state = -2;
                this.builder.SetResult();
            }

            [DebuggerHidden]
            void IAsyncStateMachine.SetStateMachine(IAsyncStateMachine param0)
            {
                // Forwards to the builder, which uses it when the boxed state machine is attached.
                this.builder.SetStateMachine(param0);
            }
        }

        /// <summary>
        /// Shared holder for a file name, so the closure below reads the current value when it
        /// runs, not when it is created.
        /// </summary>
        private sealed class FileNameClosure
        {
            public string fileName;

            public FileNameClosure()
            {
            }
        }

        /// <summary>
        /// Captures the form, the target node and the file-name holder, so address reading can be
        /// passed around as a parameterless method.
        /// </summary>
        private sealed class ImportClosure
        {
            public FileNameClosure nameContext;

            public TreeNode node;

            public MainWindow owner;

            public ImportClosure()
            {
            }

            /// <summary>
            /// Runs a full, non-check scan and discards its bool result. The file name is read from
            /// nameContext at call time.
            /// </summary>
            public void ReadAddresses()
            {
                this.owner.ReadMboxAddresses(this.node, this.nameContext.fileName, false);
            }
        }
    }
}
