/*
 * Runs the wizard's Exchange targets end to end against EWSClient, whose static StoreFolder is a
 * directory tree: one subfolder per mailbox, one .eml file per message. Exchange builds a wizard
 * with DBX sources and credentials. Each test then invokes the window's own connect or convert
 * methods through reflection, and Messages counts the .eml files that arrived. Runs started by
 * ConnectMailboxes continue on another thread, so WaitForRun pumps the message loop until the
 * final message-box text appears. ConvertMailboxes is called directly and has finished when it
 * returns, so its results are asserted at once.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Windows.Forms;
using Aspose.Email.Clients.Exchange;
using Aspose.Email.Clients.Exchange.WebService;
using PstReader;
using Xunit;

namespace PSTConverterWizard.Tests
{
    public class ExchangeTests
    {
        // An Exchange target (25) with its account, a fresh server store and a DBX file of three messages for each name.
        private static Wizard Exchange(bool impersonate, params string[] files)
        {
            Wizard wizard = new Wizard();
            // StoreFolder is static, so assigning it here gives every wizard built afterwards a
            // new, empty store and message counts start at zero.
            EWSClient.StoreFolder = Wizard.NewFolder();
            string sources = Wizard.NewFolder();
            foreach (string file in files)
            {
                string path = Path.Combine(sources, file);
                Dbx.Write(path, Dbx.Message("One", "a@example.com", "b@example.com"), Dbx.Message("Two", "a@example.com", "b@example.com"),
                    Dbx.Message("Three", "a@example.com", "b@example.com"));
                // Slashes become backslashes, as every test here does before handing a path to the
                // window.
                wizard.Get<List<string>>("srcMboxFiles").Add(path.Replace('/', '\\'));
            }
            // Selecting through the target combo box runs the window's selection handling the way
            // a user's choice would.
            wizard.ChooseTarget(25);
            wizard.Get<TextBox>("mailboxTextBox").Text = "admin@example.com";
            wizard.Get<TextBox>("passwordTextBox").Text = "secret";
            wizard.Get<CheckBox>("impersonateCheckBox").Checked = impersonate;
            return wizard;
        }

        private static int Messages(string mailbox, string folder)
        {
            string path = Path.Combine(EWSClient.StoreFolder, mailbox, folder);
            // A folder that was never created counts as zero, so tests can assert absence without
            // catching DirectoryNotFoundException.
            return Directory.Exists(path) ? Directory.GetFiles(path, "*.eml").Length : 0;
        }

        // The run goes on its own thread and ends with the demo message.
        private static void WaitForRun(Wizard wizard)
        {
            // The 60-second deadline stops a run that never shows the end text from hanging the
            // test; the later assertions then fail instead.
            DateTime end = DateTime.Now.AddSeconds(60);
            // DoEvents pumps this thread's messages so the Wizard's timer can record and close
            // message boxes; without it Messages would never change.
            while (!wizard.Messages.Contains(ResourceStrings.GetString(22303)) && DateTime.Now < end)
                Application.DoEvents();
        }

        [Fact]
        public void ExchangeRunCopiesTheFileIntoAFolderOfTheMailbox()
        {
            using (Wizard wizard = Exchange(false, "Inbox.dbx"))
            {
                // ThreeMessageDbx also produces a file named Inbox.dbx (StoreTests relies on that
                // name), so the folder asserted below keeps that name.
                wizard.Get<List<string>>("srcMboxFiles")[0] = ConvertTests.ThreeMessageDbx(Wizard.NewFolder()).Replace('/', '\\');
                // The report path is the installation path followed directly by a resource file
                // name; deleting the file first means the "Exported: 3/3" check reads only this
                // run's report.
                string report = wizard.Get<string>("strInstallationPath") + ResourceStrings.GetString(3218);
                File.Delete(report);
                wizard.Call("ConnectMailboxes");
                WaitForRun(wizard);
                Assert.Equal(3, Messages("admin@example.com", "Inbox.dbx"));
                Assert.Contains("Exported: 3/3", File.ReadAllText(report));
                Assert.Contains(ResourceStrings.GetString(21988) + ResourceStrings.GetString(23736), wizard.Messages);
                // Again, into the folder that the first run made.
                wizard.Messages.Clear();
                // Messages was cleared just before, so WaitForRun must see this run's end text
                // rather than returning at once on the first run's.
                wizard.Call("ConnectMailboxes");
                WaitForRun(wizard);
                // Six means the second run appended into the existing folder; a replaced or newly
                // made sibling folder would show three.
                Assert.Equal(6, Messages("admin@example.com", "Inbox.dbx"));
                Assert.Contains(ResourceStrings.GetString(21988) + ResourceStrings.GetString(23736), wizard.Messages);
            }
        }

        [Fact]
        public void ImpersonatedRunCopiesEachFileIntoItsChosenMailbox()
        {
            using (Wizard wizard = Exchange(true, "a.dbx", "b.dbx", "c.dbx"))
            {
                // Existing subfolders of the store act as mailboxes, so the grid menu gets alice
                // and bob after its first item.
                Directory.CreateDirectory(Path.Combine(EWSClient.StoreFolder, "alice@example.com"));
                Directory.CreateDirectory(Path.Combine(EWSClient.StoreFolder, "bob@example.com"));
                wizard.Call("ConnectMailboxes");
                // With impersonation on, connecting moves to the third tab (index 2) for choosing
                // mailboxes, and the run waits for ValidateAndAdvance.
                Assert.Equal(2, wizard.Get<TabControl>("wizardTabs").SelectedIndex);
                ContextMenuStrip menu = wizard.Get<ContextMenuStrip>("gridContextMenu");
                Assert.Equal("alice <alice@example.com>", menu.Items[1].Text);
                for (int row = 0; row < 2; row++)
                {
                    // A click on column 2 of a row targets that row for the menu. Item row+1 then
                    // gives alice to row 0 (a.dbx) and bob to row 1 (b.dbx), leaving row 2 (c.dbx)
                    // without a mailbox.
                    wizard.Call("OnGridCellClick", null, new DataGridViewCellEventArgs(2, row));
                    menu.Items[row + 1].PerformClick();
                }
                wizard.Call("ValidateAndAdvance", null, EventArgs.Empty);
                WaitForRun(wizard);
                Assert.Equal(3, Messages("alice@example.com", "a.dbx"));
                Assert.Equal(3, Messages("bob@example.com", "b.dbx"));
                // c.dbx had no mailbox chosen, so no folder of that name may exist anywhere in the
                // store.
                Assert.Empty(Directory.GetDirectories(EWSClient.StoreFolder, "c.dbx", SearchOption.AllDirectories));
            }
        }

        [Fact]
        public void Office365RunCopiesTheFileIntoTheSignedInMailbox()
        {
            using (Wizard wizard = Exchange(false, "Inbox.dbx"))
            {
                // Setting operationMode, the client and mailboxInfo by hand skips the sign-in that
                // ConnectMailboxes would do, so ConvertMailboxes runs on this thread.
                wizard.Set("operationMode", 24);
                wizard.Get<TextBox>("destinationTextBox").Text = "Imported";
                wizard.Window.Client = EWSClient.GetEWSClient("https://127.0.0.1/EWS/Exchange.asmx", "user@example.com", "secret");
                wizard.Set("mailboxInfo", wizard.Window.Client.GetMailboxInfo("user@example.com"));
                wizard.Call("ConvertMailboxes");
                // The destination text becomes a parent folder, giving Imported/Inbox.dbx inside
                // the signed-in mailbox.
                Assert.Equal(3, Messages("user@example.com", Path.Combine("Imported", "Inbox.dbx")));
                Assert.Contains(ResourceStrings.GetString(21988) + ResourceStrings.GetString(23980) + "Imported", wizard.Messages);
                wizard.Call("ConvertMailboxes");
                Assert.Equal(6, Messages("user@example.com", Path.Combine("Imported", "Inbox.dbx")));

                // A mailbox chosen for the file that can't be impersonated: the file is left out.
                wizard.Get<CheckBox>("impersonateCheckBox").Checked = true;
                // The two lists are extended together, pairing the file Inbox.dbx with a mailbox
                // that has no folder in the store.
                wizard.Get<List<string>>("mailboxKeys").Add("Inbox.dbx");
                wizard.Get<List<string>>("cellValues").Add("nobody@example.com");
                wizard.Call("ConvertMailboxes");
                Assert.False(Directory.Exists(Path.Combine(EWSClient.StoreFolder, "nobody@example.com")));
                // The count stays at six: with impersonation on, the file is not sent to the
                // signed-in mailbox either.
                Assert.Equal(6, Messages("user@example.com", Path.Combine("Imported", "Inbox.dbx")));
            }
        }

        [Fact]
        public void FailedOffice365SignInEndsInTheConnectMessageWhateverClientAnEarlierConnectLeft()
        {
            using (Wizard wizard = Exchange(false, "Inbox.dbx"))
            {
                // Leaves a client on the window as an earlier connect would, to show that a failed
                // sign-in does not go on with it.
                wizard.Window.Client = EWSClient.GetEWSClient("https://127.0.0.1/EWS/Exchange.asmx", "admin@example.com", "secret");
                wizard.ChooseTarget(24);
                wizard.Call("ConnectMailboxes");
                // This failure ends in a message box rather than the completion text, so the loop
                // waits for any message at all, for up to 30 seconds.
                DateTime end = DateTime.Now.AddSeconds(30);
                while (wizard.Messages.Count == 0 && DateTime.Now < end)
                    Application.DoEvents();
                // Exactly one message, the connect failure, and nothing was copied.
                Assert.Equal(new[] { ResourceStrings.GetString(42326) }, wizard.Messages);
                Assert.Equal(0, Messages("admin@example.com", "Inbox.dbx"));
            }
        }

        [Fact]
        public void ConnectNeedsThePasswordAndTheRunAChosenMailbox()
        {
            using (Wizard wizard = Exchange(true, "a.dbx"))
            {
                // The empty password yields the first expected message. The second connect gets
                // through, and ValidateAndAdvance, with impersonation on and no mailbox chosen for
                // a.dbx, yields the second.
                wizard.Get<TextBox>("passwordTextBox").Text = "";
                wizard.Call("ConnectMailboxes");
                wizard.Get<TextBox>("passwordTextBox").Text = "secret";
                wizard.Call("ConnectMailboxes");
                wizard.Call("ValidateAndAdvance", null, EventArgs.Empty);
                Assert.Equal(new[] { ResourceStrings.GetString(41744), ResourceStrings.GetString(34152) }, wizard.Messages);
            }
        }
    }
}
