using System;
using System.IO;
using Aspose.Email.Storage.Pst;
using PstReader;

namespace PSTConverterWizard
{
    public partial class MainWindow
    {
        // The split sizes, in the order of pstSizeComboBox's items.
        private static readonly long[] pstSizeLimits = { 1L << 20, 1L << 30, 2L << 30, 5L << 30, 10L << 30 };

        /// <summary>
        /// pstBasePath stays the same across splits so every numbered store shares one stem, while
        /// pstPath always names the store now open.
        /// </summary>
        private string pstBasePath;
        private string pstPath;
        private int pstNumber;

        // Names a new store in the destination: Mailbox_ and the time, as the MBOX target does.
        private string NewStoreBasePath(string destination)
        {
            return destination + ResourceStrings.GetString(4902) + ResourceStrings.GetString(13238) + DateTime.Now.ToString(ResourceStrings.GetString(30801));
        }

        // Creates the PST store (the first time) and a folder in it for one source file.
        private FolderInfo OpenPstFolder(string destination, string folderName)
        {
            // The store is created on first use only, so later source files each get a folder in
            // the same store.
            if (personalStorage == null)
            {
                pstBasePath = NewStoreBasePath(destination);
                pstNumber = 1;
                pstPath = pstBasePath + ".pst";
                personalStorage = PersonalStorage.Create(pstPath, FileFormatVersion.Unicode);
            }
            return personalStorage.RootFolder.AddSubFolder(folderName);
        }

        // Once the store has reached the chosen size, goes on in a folder of the same name in the next store.
        private void CheckPstSize(ref FolderInfo folderInfo, string treePath, string currentFolder)
        {
            // Only the file on disk is measured, and only when this is called, so a store can pass
            // the limit before the split happens.
            if (new FileInfo(pstPath).Length < pstSizeLimits[pstSizeIndex])
                return;
            // The full store is disposed before the next is created; folderInfo is passed by ref
            // because it must then point into the new store.
            personalStorage.Dispose();
            pstNumber++;
            // The first store has no number; the second is the base path, the separator string,
            // "2" and ".pst".
            pstPath = pstBasePath + ResourceStrings.GetString(4922) + pstNumber.ToString() + ".pst";
            personalStorage = PersonalStorage.Create(pstPath, FileFormatVersion.Unicode);
            folderInfo = personalStorage.RootFolder.AddSubFolder(currentFolder);
        }

        // Opens the Notes session and the database that the run writes into.
        private void OpenNotesDatabase(string destination)
        {
            notesSession = new Domino.NotesSession();
            notesDatabase = notesSession.GetDatabase("", NewStoreBasePath(destination) + ".nsf", true);
        }
    }
}
