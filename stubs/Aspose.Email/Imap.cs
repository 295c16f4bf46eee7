// Stand-in for Aspose.Email's IMAP client, handing on to MailKit.
using System;

namespace Aspose.Email.Clients
{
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
    public class ImapClient : IDisposable
    {
        public ImapClient(string host, int port, string user, string password) { throw new NotImplementedException(); }
        public SecurityOptions SecurityOptions { get; set; }
        public int Timeout { get; set; }
        public void AppendMessage(string folder, MailMessage message) { throw new NotImplementedException(); }
        public void SelectFolder(string folder) { throw new NotImplementedException(); }
        public bool ExistFolder(string folder) { throw new NotImplementedException(); }
        public void CreateFolder(string folder) { throw new NotImplementedException(); }
        public void Dispose() { }
    }
}
