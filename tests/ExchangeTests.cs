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
            EWSClient.StoreFolder = Wizard.NewFolder();
            string sources = Wizard.NewFolder();
            foreach (string file in files)
            {
                string path = Path.Combine(sources, file);
                Dbx.Write(path, Dbx.Message("One", "a@example.com", "b@example.com"), Dbx.Message("Two", "a@example.com", "b@example.com"),
                    Dbx.Message("Three", "a@example.com", "b@example.com"));
                wizard.Get<List<string>>("srcMboxFiles").Add(path.Replace('/', '\\'));
            }
            wizard.ChooseTarget(25);
            wizard.Get<TextBox>("pathTextBox").Text = "admin@example.com";
            wizard.Get<TextBox>("passwordTextBox").Text = "secret";
            wizard.Get<CheckBox>("impersonateCheckBox").Checked = impersonate;
            return wizard;
        }

        private static int Messages(string mailbox, string folder)
        {
            string path = Path.Combine(EWSClient.StoreFolder, mailbox, folder);
            return Directory.Exists(path) ? Directory.GetFiles(path, "*.eml").Length : 0;
        }

        // The run goes on its own thread and ends with the demo message.
        private static void WaitForRun(Wizard wizard)
        {
            DateTime end = DateTime.Now.AddSeconds(60);
            while (!wizard.Messages.Contains(ResourceStrings.GetString(22303)) && DateTime.Now < end)
                Application.DoEvents();
        }

        [Fact]
        public void ConnectNeedsThePasswordAndTheRunAChosenMailbox()
        {
            using (Wizard wizard = Exchange(true, "a.dbx"))
            {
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
