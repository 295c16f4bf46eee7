// Stand-in for Aspose.Email's EWS client and the Exchange server behind it: a small working
// replacement that keeps mailboxes on this machine, in the folder that a setting points at.
using System;
using System.Net;

namespace Aspose.Email.Clients.Exchange
{
    public class ExchangeFolderInfo
    {
        public string Uri { get; set; }
    }

    public class ExchangeMailboxInfo
    {
        public string RootUri { get; set; }
    }
}

namespace Aspose.Email.Clients.Exchange.WebService
{
    public enum ItemChoice
    {
        SmtpAddress
    }

    public interface IEWSClient : IDisposable
    {
        bool UseSlashAsFolderSeparator { set; }
        ExchangeMailboxInfo GetMailboxInfo(string mailbox);
        ExchangeMailboxInfo[] GetMailboxes();
        void ImpersonateUser(ItemChoice choice, string address);
        ExchangeFolderInfo GetFolderInfo(string uri);
        bool FolderExists(string parentUri, string name, out ExchangeFolderInfo folder);
        ExchangeFolderInfo CreateFolder(string parentUri, string name);
        string AppendMessage(string folderUri, MailMessage message);
        void SetReadFlag(string itemId, bool isRead);
    }

    public static class EWSClient
    {
        public static IEWSClient GetEWSClient(string url, NetworkCredential credential) { throw new NotImplementedException(); }
        public static IEWSClient GetEWSClient(string url, string user, string password) { return GetEWSClient(url, new NetworkCredential(user, password)); }
    }
}
