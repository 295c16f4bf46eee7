// Shared by the IMAP stand-ins (Aspose.Email's ImapClient, MailBee's Imap, Chilkat's Imap): folder
// paths written with the server's separator, looked up and created through MailKit.
using System;
using MailKit;
using MailKit.Net.Imap;

namespace StandIns
{
    internal static class MailKitImap
    {
        // Runs a call of a stand-in whose methods answer false on failure.
        public static bool Succeeds(Action action)
        {
            try
            {
                action();
                return true;
            }
            catch
            {
                return false;
            }
        }

        public static IMailFolder Find(ImapClient client, string path)
        {
            try
            {
                return client.GetFolder(path);
            }
            catch (FolderNotFoundException)
            {
                return null;
            }
        }

        // CREATE of the last level; the levels above it are created when missing.
        public static void CreateFolder(ImapClient client, string path)
        {
            FolderNamespace personal = client.PersonalNamespaces[0];
            string[] names = path.Split(personal.DirectorySeparator);
            IMailFolder parent = client.GetFolder(personal);
            for (int index = 0; index < names.Length; index++)
            {
                IMailFolder existing = index < names.Length - 1 ? Find(client, string.Join(personal.DirectorySeparator.ToString(), names, 0, index + 1)) : null;
                parent = existing ?? parent.Create(names[index], true);
            }
        }
    }
}
