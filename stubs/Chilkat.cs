// Stand-in for Chilkat's IMAP component, handing on to MailKit. UnlockComponent is a licence
// check: this stand-in always refuses. Its methods return false on failure.
using System;
using MailKit;
using MailKit.Security;
using MimeKit;
using StandIns;

namespace Chilkat
{
    public class Imap
    {
        private readonly MailKit.Net.Imap.ImapClient client = new MailKit.Net.Imap.ImapClient();

        public bool UnlockComponent(string unlockCode) { return false; }
        public bool Ssl { get; set; }
        public int Port { get; set; }

        /// <summary>
        /// Ssl is ignored here and MailKit picks TLS from the port, whereas Chilkat's Ssl property
        /// selects an implicit TLS connection.
        /// </summary>
        public bool Connect(string host)
        {
            return MailKitImap.Succeeds(() => client.Connect(host, Port, SecureSocketOptions.Auto));
        }

        public bool Login(string user, string password)
        {
            return MailKitImap.Succeeds(() => client.Authenticate(user, password));
        }

        public bool CreateMailbox(string mailbox)
        {
            return MailKitImap.Succeeds(() => MailKitImap.CreateFolder(client, mailbox));
        }

        public bool Disconnect()
        {
            return MailKitImap.Succeeds(() => client.Disconnect(true));
        }

        public bool AppendMail(string mailbox, Email email)
        {
            return MailKitImap.Succeeds(() => client.GetFolder(mailbox).Append(new AppendRequest(email.Mime)));
        }
    }

    public class Email
    {
        internal MimeMessage Mime { get; private set; }

        public bool LoadEml(string path)
        {
            return MailKitImap.Succeeds(() => Mime = MimeMessage.Load(path));
        }
    }
}
