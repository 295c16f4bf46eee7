/*
 * Drives the Exchange targets. ConnectMailboxes starts the connection state machine.
 * ShowMailboxScreen with step 0 only disables Next; any other step fills the mailbox page with one
 * grid row per source file, in srcMboxFiles order, and turns each available mailbox into an item
 * of gridContextMenu. Picking an item writes its text into the target cell of the row whose index
 * the menu's Tag holds. StartMigrationRun then sends Office 365 to the conversion path and the
 * other Exchange targets to the server migration, each on a background thread.
 */
using System;
using System.Runtime.CompilerServices;
using System.Threading;
using System.Windows.Forms;
using Aspose.Email.Clients.Exchange;
using PstReader;

namespace PSTConverterWizard
{
    public partial class MainWindow
    {
        // The async void connect: starts ConnectMailboxesStateMachine, as the compiler's stub does.
        private void ConnectMailboxes()
        {
            // The state machine is a struct; state -1 means it has not started yet, and
            // builder.Start runs it on the calling UI thread until its first await.
            ConnectMailboxesStateMachine stateMachine = default(ConnectMailboxesStateMachine);
            stateMachine.builder = AsyncVoidMethodBuilder.Create();
            stateMachine.owner = this;
            stateMachine.state = -1;
            stateMachine.builder.Start(ref stateMachine);
        }

        // With impersonation: 0 while connecting; 1 once the mailboxes are known: the mailbox page,
        // a row for each source file whose mailbox is chosen through gridContextMenu.
        private void ShowMailboxScreen(int step)
        {
            // Step 0 only disables Next; any other step builds the mailbox page.
            if (step == 0)
            {
                ShowConnectScreen(-1);
                return;
            }
            // Enables Next and Convert again and hides the progress bar left over from connecting.
            RestoreControls();
            // The menu and the grid are cleared first so that a second connect does not duplicate
            // mailboxes or rows.
            gridContextMenu.Items.Clear();
            foreach (ExchangeMailboxInfo mailbox in availableMailboxes)
            {
                string text = mailbox.DisplayName + ResourceStrings.GetString(14627) + ResourceStrings.GetString(14622) + mailbox.EmailAddress + ResourceStrings.GetString(34149);
                gridContextMenu.Items.Add(text, null, OnMailboxChosen);
            }
            mailboxKeys.Clear();
            itemsGrid.Rows.Clear();
            foreach (string sourcePath in srcMboxFiles)
            {
                string fileName = sourcePath.Substring(sourcePath.LastIndexOf('\\') + 1);
                // mailboxKeys keeps each file name at the same index as its grid row.
                mailboxKeys.Add(fileName);
                itemsGrid.Rows.Add(fileName, ResourceStrings.GetString(5445), ResourceStrings.GetString(5445));
            }
            // Tab 2 is the mailbox page.
            wizardTabs.SelectedIndex = 2;
        }

        private void OnMailboxChosen(object sender, EventArgs e)
        {
            // gridContextMenu.Tag must hold the clicked row's index as a boxed int before an item
            // is chosen, or the cast fails.
            itemsGrid.Rows[(int)gridContextMenu.Tag].Cells[1].Value = ((ToolStripItem)sender).Text;
        }

        // While connecting (-1: on the current page); RestoreScanControls puts it back after an error.
        private void ShowConnectScreen(int screen)
        {
            nextButton.Enabled = false;
        }

        private void StartMigrationRun()
        {
            // Mode 24 is Office 365.
            if (operationMode == 24)
                StartConversion();
            else
                StartServerMigration();
        }

        private void StartConversion()
        {
            // Without a chosen output folder, the run falls back to the temporary export root set
            // in the constructor.
            if (string.IsNullOrEmpty(outputFolder))
                outputFolder = exportRootPath;
            StartRunThread(ConvertMailboxes);
        }

        private void StartServerMigration()
        {
            if (string.IsNullOrEmpty(outputFolder))
                outputFolder = exportRootPath;
            StartRunThread(ExportToExchange);
        }
    }
}
