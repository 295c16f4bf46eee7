// Stand-in for Aspose.Email's IMAP client, handing on to MailKit.
using System;
using MailKit;
using MailKit.Security;
using StandIns;

namespace Aspose.Email.Clients
{
    /// <summary>
    /// Only None and Auto here; Aspose.Email also has SSLExplicit, SSLImplicit and SSLAuto.
    /// </summary>
    public enum SecurityOptions
    {
        None,
        Auto
    }

    public class OAuthNetworkCredential : System.Net.NetworkCredential
    {
        public OAuthNetworkCredential(string accessToken) { AccessToken = accessToken; }
        public string AccessToken { get; }
    }
}

namespace Aspose.Email.Clients.Imap
{
    // Connects and logs in on the first command; a failed command throws.
    public class ImapClient : IDisposable
    {
        private readonly MailKit.Net.Imap.ImapClient client = new MailKit.Net.Imap.ImapClient();
        private readonly string host;
        private readonly int port;
        private readonly string user;
        private readonly string password;

        public ImapClient(string host, int port, string user, string password)
        {
            this.host = host;
            this.port = port;
            this.user = user;
            this.password = password;
        }

        public SecurityOptions SecurityOptions { get; set; } = SecurityOptions.Auto;

        public int Timeout
        {
            get { return client.Timeout; }
            set { client.Timeout = value; }
        }

        private MailKit.Net.Imap.ImapClient Session()
        {
            if (!client.IsConnected)
                client.Connect(host, port, SecurityOptions == SecurityOptions.None ? SecureSocketOptions.None : SecureSocketOptions.Auto);
            if (!client.IsAuthenticated)
                client.Authenticate(user, password);
            return client;
        }

        /// <summary>
        /// Returns nothing, unlike Aspose.Email, which returns the appended message's id.
        /// </summary>
        public void AppendMessage(string folder, MailMessage message)
        {
            Session().GetFolder(folder).Append(new AppendRequest(message.ToMime()));
        }

        public void SelectFolder(string folder)
        {
            Session().GetFolder(folder).Open(FolderAccess.ReadWrite);
        }

        public bool ExistFolder(string folder)
        {
            return MailKitImap.Find(Session(), folder) != null;
        }

        public void CreateFolder(string folder)
        {
            MailKitImap.CreateFolder(Session(), folder);
        }

        public void Dispose()
        {
            if (client.IsConnected)
                client.Disconnect(true);
            client.Dispose();
        }
    }
}
