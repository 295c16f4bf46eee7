// Stand-in for Aspose.Email.Storage.Pst: no served package writes PST files, so this plain
// stand-in keeps the store at the .pst path as a zip archive: a folder entry for each folder
// and one .eml entry (the message's MIME text) for each message, under its folder.
using System;
using System.Collections.Generic;
using System.IO;
using System.IO.Compression;
using Aspose.Email.Mapi;

namespace Aspose.Email.Storage.Pst
{
    public enum FileFormatVersion
    {
        Unicode
    }

    public class FolderInfo
    {
        private readonly ZipArchive archive;
        private readonly string name;
        private int messageCount;

        internal FolderInfo(ZipArchive archive, string name)
        {
            this.archive = archive;
            this.name = name;
        }

        public FolderInfo AddSubFolder(string folderName)
        {
            string path = name + folderName + "/";
            archive.CreateEntry(path);
            return new FolderInfo(archive, path);
        }

        public void AddMessage(MapiMessage message)
        {
            MimeKit.MimeMessage mime = message.ToMailMessage(new MailConversionOptions()).ToMime();
            messageCount++;
            using (Stream entry = archive.CreateEntry(name + messageCount + ".eml").Open())
                mime.WriteTo(entry);
        }
    }

    public class PersonalStorage : IDisposable
    {
        private readonly ZipArchive archive;

        private PersonalStorage(string path)
        {
            archive = new ZipArchive(new FileStream(path, FileMode.Create), ZipArchiveMode.Create);
            RootFolder = new FolderInfo(archive, string.Empty);
        }

        public static PersonalStorage Create(string path, FileFormatVersion version)
        {
            return new PersonalStorage(path);
        }

        public FolderInfo RootFolder { get; }

        public void Dispose()
        {
            archive.Dispose();
        }
    }
}
