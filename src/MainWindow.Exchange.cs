using System;
using System.Windows.Forms;
using PstReader;

namespace PSTConverterWizard
{
    public partial class MainWindow
    {
        private void ConnectMailboxes()
        {
            throw new NotImplementedException();
        }

        private void ShowMailboxScreen(int step)
        {
        }

        private void ShowConnectScreen(int screen)
        {
        }

        private void StartMigrationRun()
        {
        }

        private void StartConversion()
        {
        }

        private void StartServerMigration()
        {
        }

        private void Close_Wizard_Migrator()
        {
        }
    }
}
