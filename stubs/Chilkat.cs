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

        public bool Connect(string host)
        {
            try
            {
                client.Connect(host, Port, SecureSocketOptions.Auto);
                return true;
            }
            catch
            {
                return false;
            }
        }

        public bool Login(string user, string password)
        {
            try
            {
                client.Authenticate(user, password);
                return true;
            }
            catch
            {
                return false;
            }
        }

        public bool CreateMailbox(string mailbox)
        {
            try
            {
                MailKitImap.CreateFolder(client, mailbox);
                return true;
            }
            catch
            {
                return false;
            }
        }

        public bool Disconnect()
        {
            try
            {
                client.Disconnect(true);
                return true;
            }
            catch
            {
                return false;
            }
        }

        public bool AppendMail(string mailbox, Email email)
        {
            try
            {
                client.GetFolder(mailbox).Append(new AppendRequest(email.Mime));
                return true;
            }
            catch
            {
                return false;
            }
        }
    }

    public class Email
    {
        internal MimeMessage Mime { get; private set; }

        public bool LoadEml(string path)
        {
            try
            {
                Mime = MimeMessage.Load(path);
                return true;
            }
            catch
            {
                return false;
            }
        }
    }
}
