// Stand-in for MailBee.NET's IMAP component and MIME message, handing on to MailKit and MimeKit.
// Its methods return false (or null) on failure.
using System;
using System.Text.RegularExpressions;
using MailKit;
using MailKit.Security;
using MimeKit;
using StandIns;

namespace MailBee.ImapMail
{
    [Flags]
    public enum SystemMessageFlags
    {
        None = 0,
        Seen = 1
    }

    public static class MessageFlagSet
    {
        // The IMAP form of the flags, e.g. "\Seen".
        public static string SystemFlagsToString(SystemMessageFlags flags)
        {
            string text = string.Empty;
            foreach (SystemMessageFlags flag in Enum.GetValues(typeof(SystemMessageFlags)))
            {
                if (flag != SystemMessageFlags.None && (flags & flag) == flag)
                    text += (text.Length > 0 ? " \\" : "\\") + flag;
            }
            return text;
        }
    }

    public class FolderCollection
    {
        public int Count { get; set; }
    }

    // The session log: written to Filename while Enabled, started over when it reaches MaxSize,
    // closed when the session ends.
    public class Logger : IProtocolLogger
    {
        private ProtocolLogger file;

        public bool Enabled { get; set; }
        public string Filename { get; set; }
        public long MaxSize { get; set; }
        public IAuthenticationSecretDetector AuthenticationSecretDetector { get; set; }

        private ProtocolLogger Writer()
        {
            if (!Enabled || Filename == null)
                return null;
            if (file != null && MaxSize > 0 && file.Stream.Length >= MaxSize)
            {
                file.Dispose();
                file = new ProtocolLogger(Filename, false);
            }
            if (file == null)
                file = new ProtocolLogger(Filename);
            file.AuthenticationSecretDetector = AuthenticationSecretDetector;
            return file;
        }

        public void LogConnect(Uri uri) { Writer()?.LogConnect(uri); }
        public void LogClient(byte[] buffer, int offset, int count) { Writer()?.LogClient(buffer, offset, count); }
        public void LogServer(byte[] buffer, int offset, int count) { Writer()?.LogServer(buffer, offset, count); }
        public void Dispose()
        {
            file?.Dispose();
            file = null;
        }
    }

    public class Imap
    {
        private readonly MailKit.Net.Imap.ImapClient client;

        public Imap()
        {
            client = new MailKit.Net.Imap.ImapClient(Log);
        }

        public Logger Log { get; } = new Logger();
        public bool IsConnected { get { return client.IsConnected; } }

        public bool Connect(string host, int port)
        {
            return MailKitImap.Succeeds(() => client.Connect(host, port, SecureSocketOptions.Auto));
        }

        public bool Login(string user, string password)
        {
            return MailKitImap.Succeeds(() => client.Authenticate(user, password));
        }

        public bool SelectFolder(string folder)
        {
            return MailKitImap.Succeeds(() => client.GetFolder(folder).Open(FolderAccess.ReadWrite));
        }

        public bool UploadMessage(MailBee.Mime.MailMessage message, string folder, string flags, DateTime date)
        {
            return MailKitImap.Succeeds(() =>
            {
                MessageFlags messageFlags = MessageFlags.None;
                foreach (string flag in flags.Split(new[] { ' ' }, StringSplitOptions.RemoveEmptyEntries))
                    messageFlags |= (MessageFlags)Enum.Parse(typeof(MessageFlags), flag.TrimStart('\\'), true);
                AppendRequest request = new AppendRequest(message.Mime, messageFlags);
                if (date != DateTime.MinValue)
                    request.InternalDate = new DateTimeOffset(date);
                client.GetFolder(folder).Append(request);
            });
        }

        public bool Disconnect()
        {
            return MailKitImap.Succeeds(() =>
            {
                client.Disconnect(true);
                Log.Dispose();
            });
        }

        // The folders whose names match the pattern (IMAP LIST wildcards * and %).
        public FolderCollection DownloadFolders(bool subscribedOnly, string parent, string pattern)
        {
            try
            {
                // Only the first personal namespace is searched, and only the number of matching
                // folders is returned, while MailBee's FolderCollection holds the folders
                // themselves.
                FolderNamespace personal = client.PersonalNamespaces[0];
                string separator = Regex.Escape(personal.DirectorySeparator.ToString());
                string fullPattern = parent == null ? pattern : parent + personal.DirectorySeparator + pattern;
                Regex names = new Regex("^" + Regex.Escape(fullPattern).Replace("\\*", ".*").Replace("%", "[^" + separator + "]*") + "$");
                FolderCollection folders = new FolderCollection();
                foreach (IMailFolder folder in client.GetFolders(personal, StatusItems.None, subscribedOnly))
                {
                    if (names.IsMatch(folder.FullName))
                        folders.Count++;
                }
                return folders;
            }
            catch
            {
                return null;
            }
        }

        public bool CreateFolder(string folder)
        {
            return MailKitImap.Succeeds(() => MailKitImap.CreateFolder(client, folder));
        }
    }
}

namespace MailBee.Mime
{
    public class MailMessage
    {
        internal MimeMessage Mime { get; private set; }
        public DateTime Date { get; private set; }

        public bool LoadMessage(string path)
        {
            return MailKitImap.Succeeds(() =>
            {
                Mime = MimeMessage.Load(path);
                Date = Mime.Date == DateTimeOffset.MinValue ? DateTime.MinValue : Mime.Date.LocalDateTime;
            });
        }
    }
}
