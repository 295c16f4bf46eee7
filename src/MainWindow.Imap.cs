using System;
using System.Windows.Forms;
using PstReader;

namespace PSTConverterWizard
{
    public partial class MainWindow
    {
        private void StartImapUpload()
        {
            throw new NotImplementedException();
        }

        private void RecordCreatedFolder(string folder)
        {
        }
    }
}
