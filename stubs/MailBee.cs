// Stand-in for MailBee.NET's IMAP component and MIME message, handing on to MailKit and MimeKit.
using System;

namespace MailBee.ImapMail
{
    public enum SystemMessageFlags
    {
        None = 0,
        Seen = 1
    }

    public static class MessageFlagSet
    {
        public static string SystemFlagsToString(SystemMessageFlags flags) { throw new NotImplementedException(); }
    }

    public class FolderCollection
    {
        public int Count { get; set; }
    }

    public class Logger
    {
        public bool Enabled { get; set; }
        public string Filename { get; set; }
        public long MaxSize { get; set; }
    }

    public class Imap
    {
        public Logger Log { get; } = new Logger();
        public bool IsConnected { get; private set; }
        public bool Connect(string host, int port) { throw new NotImplementedException(); }
        public bool Login(string user, string password) { throw new NotImplementedException(); }
        public bool SelectFolder(string folder) { throw new NotImplementedException(); }
        public bool UploadMessage(MailBee.Mime.MailMessage message, string folder, string flags, DateTime date) { throw new NotImplementedException(); }
        public bool Disconnect() { throw new NotImplementedException(); }
        public FolderCollection DownloadFolders(bool subscribedOnly, string parent, string pattern) { throw new NotImplementedException(); }
        public bool CreateFolder(string folder) { throw new NotImplementedException(); }
    }
}

namespace MailBee.Mime
{
    public class MailMessage
    {
        public DateTime Date { get; private set; }
        public bool LoadMessage(string path) { throw new NotImplementedException(); }
    }
}
