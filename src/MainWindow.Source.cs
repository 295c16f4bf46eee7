using System;
using System.ComponentModel;
using System.Windows.Forms;
using PstReader;

namespace PSTConverterWizard
{
    public partial class MainWindow
    {
        private void FillTree()
        {
        }

        private void OnFillTreeCompleted(object sender, RunWorkerCompletedEventArgs e)
        {
            RefreshTreeView();
        }

        private void AddAddressNode(string address, TreeNode node)
        {
        }

        private void RestoreScanControls()
        {
        }

        private void NormalizeContentString(ref string text)
        {
        }
    }
}
