/*
 * Tests the IMAP target against a real dovecot server started once for the class. DovecotServer
 * writes its own config and user file under a temp folder, starts the daemon in the foreground and
 * polls until its port accepts connections. xUnit gives every ImapTests test the same instance and
 * disposes it after the last one. Each test builds a wizard through Target, picks an upload client
 * with imapProvider 0 or 1, and calls SyncMailboxesViaImap directly. It then reads the uploaded
 * subjects back with MailKit. Every test writes to a folder of its own name, so results in the
 * shared mailbox don't mix.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.IO;
using System.Linq;
using System.Net;
using System.Net.Sockets;
using System.Threading;
using System.Windows.Forms;
using MailKit;
using MailKit.Net.Imap;
using MailKit.Security;
using Xunit;

namespace PSTConverterWizard.Tests
{
    // Debian's dovecot on 127.0.0.1 at a free port, with one user whose mail is kept in a temp folder.
    public sealed class DovecotServer : IDisposable
    {
        public const string User = "tester";
        public const string Password = "secret";
        public int Port { get; }
        private readonly string config;
        private readonly Process master;

        public DovecotServer()
        {
            string folder = Wizard.NewFolder();
            string mail = Path.Combine(folder, "mail");
            Directory.CreateDirectory(mail);
            // When not running as root, the current user and its primary group become the daemon's
            // internal, login and mail users, so the server runs without privileges.
            string self = Run("id", "-un"), group = Run("id", "-gn");
            // Dovecot runs no login or mail process as root; then it takes its own users.
            bool root = self == "root";
            // Running as root, mail is written as the dovecot user, which needs write access to a
            // folder that root created.
            if (root)
                Run("chmod", "777 " + mail);
            // Binding to port 0 lets the system pick a free port; the listener is stopped so
            // dovecot can bind that port itself.
            TcpListener probe = new TcpListener(IPAddress.Loopback, 0);
            probe.Start();
            Port = ((IPEndPoint)probe.LocalEndpoint).Port;
            probe.Stop();
            string users = Path.Combine(folder, "users");
            // A passwd-file line: user name, {PLAIN} password, then empty fields.
            File.WriteAllText(users, User + ":{PLAIN}" + Password + "::::\n");
            config = Path.Combine(folder, "dovecot.conf");
            // Every path lives under the temp folder, and plain-text login without TLS is allowed.
            // auth_failure_delay = 0 makes the wrong-password test return at once. LAYOUT=fs uses
            // / as the folder separator, which is why Subjects is asked for names like
            // Aspose/Inbox.dbx.
            File.WriteAllText(config, $@"base_dir = {folder}/run
state_dir = {folder}/state
log_path = {folder}/dovecot.log
protocols = imap
listen = 127.0.0.1
ssl = no
disable_plaintext_auth = no
auth_mechanisms = plain login
auth_failure_delay = 0
default_internal_user = {(root ? "dovecot" : self)}
default_internal_group = {(root ? "dovecot" : group)}
default_login_user = {(root ? "dovenull" : self)}
mail_uid = {(root ? "dovecot" : self)}
mail_gid = {(root ? "dovecot" : group)}
first_valid_uid = 0
first_valid_gid = 0
mail_location = maildir:{mail}/%u:LAYOUT=fs
passdb {{
  driver = passwd-file
  args = {users}
}}
userdb {{
  driver = passwd-file
  args = {users}
}}
service imap-login {{
  chroot =
  inet_listener imap {{
    port = {Port}
  }}
}}
service anvil {{
  chroot =
  unix_listener anvil-auth-penalty {{
    mode = 0
  }}
}}
");
            // -F keeps dovecot in the foreground, so master is the daemon process itself and
            // Dispose can wait for it to exit.
            master = Process.Start(new ProcessStartInfo("dovecot", "-F -c " + config) { UseShellExecute = false });
            // Tries up to 100 times, 100 ms apart, about ten seconds; if the port never opens the
            // constructor still returns, and tests fail when they connect.
            for (int tries = 0; tries < 100; tries++)
            {
                try
                {
                    new TcpClient("127.0.0.1", Port).Close();
                    return;
                }
                catch (SocketException)
                {
                    Thread.Sleep(100);
                }
            }
        }

        private static string Run(string program, string arguments)
        {
            ProcessStartInfo start = new ProcessStartInfo(program, arguments) { UseShellExecute = false, RedirectStandardOutput = true };
            using (Process process = Process.Start(start))
            {
                // Output is read to the end before WaitForExit, so a full output pipe cannot stall
                // the child.
                string output = process.StandardOutput.ReadToEnd().Trim();
                process.WaitForExit();
                return output;
            }
        }

        // The subjects of the messages in a folder, read back with MailKit.
        public List<string> Subjects(string folder)
        {
            using (ImapClient client = new ImapClient())
            {
                client.Connect("127.0.0.1", Port, SecureSocketOptions.None);
                client.Authenticate(User, Password);
                IMailFolder target = client.GetFolder(folder);
                target.Open(FolderAccess.ReadOnly);
                // Fetch(0, -1) covers every message from the first to the last in mailbox order,
                // so results compare directly with the sending order.
                return target.Fetch(0, -1, MessageSummaryItems.Envelope).Select(summary => summary.Envelope.Subject).ToList();
            }
        }

        public void Dispose()
        {
            // stop is given the same config so it finds the running master; the wait for it is
            // capped at ten seconds.
            Run("dovecot", "-c " + config + " stop");
            master.WaitForExit(10000);
        }
    }

    public class ImapTests : IClassFixture<DovecotServer>
    {
        /// <summary>
        /// Subjects of the default messages, in the order they are written and expected back.
        /// </summary>
        private static readonly string[] Sent = { "One", "Two", "Three" };
        private readonly DovecotServer server;

        public ImapTests(DovecotServer server)
        {
            this.server = server;
        }

        // An IMAP target with a DBX file, "Inbox.dbx", of the messages (else three) as its source.
        private Wizard Target(string password, params string[] messages)
        {
            Wizard wizard = new Wizard();
            string source = Path.Combine(Wizard.NewFolder(), "Inbox.dbx");
            // With no messages given, three are built from Sent; otherwise the given ones are
            // written as they are.
            Dbx.Write(source, messages.Length > 0 ? messages : Sent.Select(subject => Dbx.Message(subject, "a@example.test", "b@example.test")).ToArray());
            wizard.ChooseTarget(21);
            wizard.Get<List<string>>("srcMboxFiles").Add(source.Replace('/', '\\'));
            // Connection settings go straight into the window's fields instead of through a page.
            wizard.Set("serverHost", "127.0.0.1");
            wizard.Set("serverPort", server.Port);
            wizard.Set("loginUser", DovecotServer.User);
            wizard.Set("loginPassword", password);
            return wizard;
        }

        [Fact]
        public void AsposeClientUploadsTheFileIntoAFolderNamedAfterIt()
        {
            using (Wizard wizard = Target(DovecotServer.Password))
            {
                wizard.Set("imapProvider", 0);
                wizard.Get<TextBox>("destinationTextBox").Text = "Aspose";
                wizard.Call("SyncMailboxesViaImap");
                // Only the start of the first message is checked, against the same resource text
                // the Exchange tests look for after a run.
                Assert.StartsWith(PstReader.ResourceStrings.GetString(21988), wizard.Messages[0]);
                Assert.Equal(Sent, server.Subjects("Aspose/Inbox.dbx"));
            }
        }

        [Fact]
        public void MailBeeClientUploadsTheFileAndWritesItsLog()
        {
            using (Wizard wizard = Target(DovecotServer.Password))
            {
                string installation = Wizard.NewFolder() + "/";
                wizard.Set("strInstallationPath", installation);
                wizard.Set("imapProvider", 1);
                // With logging on, this client writes imap.log under the installation path;
                // finding APPEND shows the upload went through the logged session.
                wizard.Set("loggingEnabled", true);
                wizard.Get<TextBox>("destinationTextBox").Text = "MailBee";
                wizard.Call("SyncMailboxesViaImap");
                Assert.Equal(Sent, server.Subjects("MailBee/Inbox.dbx"));
                Assert.Contains("APPEND", File.ReadAllText(installation + "imap.log"));
            }
        }

        [Fact]
        public void WrongPasswordEndsTheRunWithTheLoginFailure()
        {
            foreach (int provider in new[] { 0, 1 })
                using (Wizard wizard = Target("wrong"))
                {
                    // Any box is answered Abort, and each client may show exactly one message, the
                    // login failure.
                    wizard.Answer = DialogResult.Abort;
                    wizard.Set("imapProvider", provider);
                    wizard.Get<TextBox>("destinationTextBox").Text = "Wrong";
                    wizard.Call("SyncMailboxesViaImap");
                    // The clients report differently: provider 0 shows the plain text
                    // "Authentication failed.", provider 1 a resource string.
                    Assert.Equal(new[] { provider == 0 ? "Authentication failed." : PstReader.ResourceStrings.GetString(18856) }, wizard.Messages);
                }
        }

        [Fact]
        public void MessagesPastTheSizeLimitAreNotCountedAsUploaded()
        {
            // 280000 lines of 100 bytes (98 x's plus CRLF) give a body of about 28,000,000 bytes,
            // while Small has the default body.
            string big = "Content-Type: text/plain\r\n\r\n" + string.Concat(Enumerable.Repeat(new string('x', 98) + "\r\n", 280000));
            foreach (int provider in new[] { 0, 1 })
                using (Wizard wizard = Target(DovecotServer.Password, Dbx.Message("Small", "a@example.test", "b@example.test"), Dbx.Message("Big", "a@example.test", "b@example.test", "", big)))
                {
                    string installation = Wizard.NewFolder() + "/";
                    wizard.Set("strInstallationPath", installation);
                    // Ignore answers the box raised for the oversized message, so the run
                    // continues to the end.
                    wizard.Answer = DialogResult.Ignore;
                    wizard.Set("imapProvider", provider);
                    // The folder name differs per provider, so the second pass never sees the
                    // first pass's upload.
                    wizard.Get<TextBox>("destinationTextBox").Text = "Limit" + provider;
                    wizard.Call("SyncMailboxesViaImap");
                    Assert.Equal(new[] { "Small" }, server.Subjects("Limit" + provider + "/Inbox.dbx"));
                    // 1/2: the big message is counted among those tried but not among those
                    // exported.
                    Assert.Contains("Exported: 1/2", File.ReadAllText(installation + PstReader.ResourceStrings.GetString(3218)));
                }
        }

        [Fact]
        public void ChilkatIsRefusedItsLicenceAndItsBranchUploadsThroughAClientGiven()
        {
            using (Wizard wizard = Target(DovecotServer.Password))
            {
                // The buttons are disabled first, so the assertion below shows that the refused
                // run re-enables them.
                wizard.Get<CheckBox>("useChilkatCheckBox").Checked = true;
                wizard.Get<Button>("nextButton").Enabled = wizard.Get<Button>("convertButton").Enabled = false;
                wizard.Call("SyncMailboxesViaImap");
                Assert.Equal(new[] { PstReader.ResourceStrings.GetString(19586) }, wizard.Messages);
                Assert.True(wizard.Get<Button>("nextButton").Enabled && wizard.Get<Button>("convertButton").Enabled);
                // The upload branch is then run directly: a client logged in by hand is passed as
                // the eighth argument of ReadFolderStructure, with target 21.
                Chilkat.Imap imap = new Chilkat.Imap { Port = server.Port };
                // The && chain stops at the first failing step; the destination folder is created
                // before anything is uploaded.
                Assert.True(imap.Connect("127.0.0.1") && imap.Login(DovecotServer.User, DovecotServer.Password) && imap.CreateMailbox("Chilkat/Inbox.dbx"));
                string source = wizard.Get<List<string>>("srcMboxFiles")[0];
                wizard.Call("ReadFolderStructure", 21, null, "Chilkat/Inbox.dbx", source, "", null, null, imap, null);
                Assert.Equal(Sent, server.Subjects("Chilkat/Inbox.dbx"));
            }
        }
    }
}
