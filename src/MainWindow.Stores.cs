using System;
using Aspose.Email.Storage.Pst;
using PstReader;

namespace PSTConverterWizard
{
    public partial class MainWindow
    {
        // Creates the PST store (the first time) and a folder in it for one source file.
        private FolderInfo OpenPstFolder(string destination, string folderName)
        {
            throw new NotImplementedException();
        }

        private void CheckPstSize(ref FolderInfo folderInfo, string treePath, string currentFolder)
        {
        }

        // Opens the Notes session and the database that the run writes into.
        private void OpenNotesDatabase(string destination)
        {
            throw new NotImplementedException();
        }
    }
}
