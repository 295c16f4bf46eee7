// Stand-in for Chilkat's IMAP component, handing on to MailKit. UnlockComponent is a licence
// check: this stand-in always refuses.
using System;

namespace Chilkat
{
    public class Imap
    {
        public bool UnlockComponent(string unlockCode) { return false; }
        public bool Ssl { get; set; }
        public int Port { get; set; }
        public bool Connect(string host) { throw new NotImplementedException(); }
        public bool Login(string user, string password) { throw new NotImplementedException(); }
        public bool CreateMailbox(string mailbox) { throw new NotImplementedException(); }
        public bool Disconnect() { throw new NotImplementedException(); }
        public bool AppendMail(string mailbox, Email email) { throw new NotImplementedException(); }
    }

    public class Email
    {
        public bool LoadEml(string path) { throw new NotImplementedException(); }
    }
}
