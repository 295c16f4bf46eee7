// Stand-in for Aspose.Email's EWS client and the Exchange server behind it: a small working
// replacement that keeps mailboxes on this machine, in the folder that a setting points at (the
// "ExchangeStoreFolder" key of the program's App.config, relative to the program's folder, or
// EWSClient.StoreFolder): a folder for each mailbox (named by its address) and for each mail
// folder, an .eml file for each message. No url is contacted: every url reaches this store.
using System;
using System.Collections.Generic;
using System.Configuration;
using System.IO;
using System.Net;

namespace Aspose.Email.Clients.Exchange
{
    public class ExchangeFolderInfo
    {
        public string Uri { get; set; }
    }

    public class ExchangeMailboxInfo
    {
        public string DisplayName { get; set; }
        public string EmailAddress { get; set; }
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
        public static string StoreFolder { get; set; } = Path.Combine(AppDomain.CurrentDomain.BaseDirectory,
            ConfigurationManager.AppSettings["ExchangeStoreFolder"] ?? Path.Combine(Path.GetTempPath(), "ExchangeStore"));

        // There is no account database: any user and password log in. An OAuth credential
        // exists only after a real sign-in.
        public static IEWSClient GetEWSClient(string url, NetworkCredential credential)
        {
            if (credential == null)
                throw new WebException("The remote server returned an error: (401) Unauthorized.");
            Directory.CreateDirectory(StoreFolder);
            return new StoreClient(StoreFolder);
        }

        public static IEWSClient GetEWSClient(string url, string user, string password) { return GetEWSClient(url, new NetworkCredential(user, password)); }
    }

    // Folder uris are paths below the store: "address/folder/subfolder".
    internal class StoreClient : IEWSClient
    {
        private readonly string store;

        public StoreClient(string store)
        {
            this.store = store;
        }

        public bool UseSlashAsFolderSeparator { get; set; }

        // A mailbox is made the first time its address is asked for (the account's first logon).
        public ExchangeMailboxInfo GetMailboxInfo(string mailbox)
        {
            Directory.CreateDirectory(PathOf(mailbox));
            return new ExchangeMailboxInfo { DisplayName = mailbox.Split('@')[0], EmailAddress = mailbox, RootUri = mailbox };
        }

        public ExchangeMailboxInfo[] GetMailboxes()
        {
            List<ExchangeMailboxInfo> mailboxes = new List<ExchangeMailboxInfo>();
            foreach (string folder in Directory.GetDirectories(store))
                mailboxes.Add(GetMailboxInfo(Path.GetFileName(folder)));
            mailboxes.Sort((first, second) => string.CompareOrdinal(first.EmailAddress, second.EmailAddress));
            return mailboxes.ToArray();
        }

        public void ImpersonateUser(ItemChoice choice, string address)
        {
            if (!Directory.Exists(PathOf(address)))
                throw new InvalidOperationException("The impersonation principal name is invalid: " + address);
        }

        public ExchangeFolderInfo GetFolderInfo(string uri)
        {
            if (!Directory.Exists(PathOf(uri)))
                throw new DirectoryNotFoundException("The specified folder could not be found in the store: " + uri);
            return new ExchangeFolderInfo { Uri = uri };
        }

        public bool FolderExists(string parentUri, string name, out ExchangeFolderInfo folder)
        {
            string uri = ChildUri(parentUri, name);
            folder = Directory.Exists(PathOf(uri)) ? new ExchangeFolderInfo { Uri = uri } : null;
            return folder != null;
        }

        public ExchangeFolderInfo CreateFolder(string parentUri, string name)
        {
            GetFolderInfo(parentUri);
            ExchangeFolderInfo folder;
            if (FolderExists(parentUri, name, out folder))
                throw new IOException("A folder with the specified name already exists: " + folder.Uri);
            folder = new ExchangeFolderInfo { Uri = ChildUri(parentUri, name) };
            Directory.CreateDirectory(PathOf(folder.Uri));
            return folder;
        }

        public string AppendMessage(string folderUri, MailMessage message)
        {
            GetFolderInfo(folderUri);
            string itemId = folderUri + "/" + Guid.NewGuid().ToString("N") + ".eml";
            message.Save(PathOf(itemId), SaveOptions.DefaultEml);
            return itemId;
        }

        // The read items of a folder are listed in its ".read" file.
        public void SetReadFlag(string itemId, bool isRead)
        {
            string path = PathOf(itemId);
            if (!File.Exists(path))
                throw new FileNotFoundException("The specified object was not found in the store: " + itemId);
            string list = Path.Combine(Path.GetDirectoryName(path), ".read");
            List<string> read = new List<string>(File.Exists(list) ? File.ReadAllLines(list) : new string[0]);
            read.Remove(Path.GetFileName(path));
            if (isRead)
                read.Add(Path.GetFileName(path));
            File.WriteAllLines(list, read);
        }

        public void Dispose()
        {
        }

        // With UseSlashAsFolderSeparator, "a/b" names folder b inside folder a.
        private string ChildUri(string parentUri, string name)
        {
            string[] parts = UseSlashAsFolderSeparator ? name.Split(new[] { '/' }, StringSplitOptions.RemoveEmptyEntries) : new[] { name };
            return parentUri + "/" + string.Join("/", parts);
        }

        private string PathOf(string uri)
        {
            string path = store;
            foreach (string part in uri.Split(new[] { '/' }, StringSplitOptions.RemoveEmptyEntries))
                path = Path.Combine(path, part);
            return path;
        }
    }
}
