using System;
using Aspose.Email;
using Aspose.Email.Mapi;
using PstReader;

namespace PSTConverterWizard
{
    public partial class MainWindow
    {
        private void ExportMessageAsDocument(MailMessage mail, MapiMessage message, string outputPath, string folderPath)
        {
            throw new NotImplementedException();
        }
    }
}
