/*
 * Checks the stores that conversion writes. Entries reads a PST back as a zip archive, so tests
 * can list each folder and message entry with its text. One test drives OpenPstFolder,
 * CheckPstSize and ReadFolderStructure by hand to show that writing moves to a second file once a
 * store grows past its size. The Notes test checks one directory per message, with its item list,
 * body and attachment.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.IO.Compression;
using System.Linq;
using Aspose.Email.Storage.Pst;
using Xunit;

namespace PSTConverterWizard.Tests
{
    public class StoreTests
    {
        // The entries of a store (the stand-in keeps it as a zip archive) with their text.
        private static Dictionary<string, string> Entries(string pstPath)
        {
            // StreamReader decodes each entry as UTF-8 by default, and ToDictionary throws if two
            // entries share a name.
            using (ZipArchive store = new ZipArchive(File.OpenRead(pstPath)))
                return store.Entries.ToDictionary(entry => entry.FullName, entry => new StreamReader(entry.Open()).ReadToEnd());
        }

        [Fact]
        public void PstStoreHoldsAFolderPerSourceFile()
        {
            using (Wizard wizard = new Wizard())
            {
                string destination = Path.GetDirectoryName(ConvertTests.Convert(wizard, 0, ConvertTests.ThreeMessageDbx(Wizard.NewFolder())));
                Dictionary<string, string> entries = Entries(Directory.GetFiles(destination, "*.pst").Single());
                // Keys are sorted so the check does not depend on archive order; the folder entry
                // ends with a slash and messages are numbered from 1.
                Assert.Equal(new[] { "Inbox.dbx/", "Inbox.dbx/1.eml", "Inbox.dbx/2.eml", "Inbox.dbx/3.eml" }, entries.Keys.OrderBy(key => key));
                Assert.Contains("Subject: Quarterly report", entries["Inbox.dbx/1.eml"]);
                // In this C# literal each \\\\ stands for two backslash characters, so the stored
                // header carries the path with its separators doubled.
                Assert.Contains("filename=\"C:\\\\Reports\\\\report.txt\"", entries["Inbox.dbx/1.eml"]);
                Assert.Contains("Subject: Contact card", entries["Inbox.dbx/3.eml"]);
            }
        }

        [Fact]
        public void StorePastItsSizeGoesOnInTheNextStore()
        {
            using (Wizard wizard = new Wizard())
            {
                string destination = Wizard.NewFolder();
                string big = Path.Combine(Wizard.NewFolder(), "Inbox.dbx");
                // 1,200,000 seeded random bytes are the same on every run and encode to 1,600,000
                // base64 characters plus line breaks, enough that the store grows past what
                // CheckPstSize allows.
                byte[] content = new byte[1200000];
                new Random(1).NextBytes(content);
                Dbx.Write(big, Dbx.Message("Big", "ann@example.com", "bob@example.com", "", "Content-Type: text/plain\r\n\r\n" + Convert.ToBase64String(content, Base64FormattingOptions.InsertLineBreaks)));
                string rest = ConvertTests.ThreeMessageDbx(Wizard.NewFolder()).Replace('/', '\\');

                FolderInfo folder = (FolderInfo)wizard.Call("OpenPstFolder", destination, "Inbox.dbx");
                object[] args = { folder, rest, "Inbox.dbx" };
                // args is passed as the parameter array itself, so a folder that CheckPstSize
                // hands back through a ref parameter lands in args[0]; before anything is written
                // it stays the same.
                wizard.Call("CheckPstSize", args);
                Assert.Same(folder, args[0]);
                wizard.Call("ReadFolderStructure", 0, folder, destination, big.Replace('/', '\\'), "Inbox.dbx", null, null, null, null);
                // After the big message, the check replaces args[0] with a folder in a new store,
                // which the next call fills.
                wizard.Call("CheckPstSize", args);
                wizard.Call("ReadFolderStructure", 0, args[0], destination, rest, "Inbox.dbx", null, null, null, null);
                // The store is disposed before its file is opened for reading.
                wizard.Get<PersonalStorage>("personalStorage").Dispose();

                // Sorting by length puts the base name before the one ending in _2.
                string[] stores = Directory.GetFiles(destination, "*.pst").OrderBy(path => path.Length).ToArray();
                Assert.Equal(2, stores.Length);
                Assert.EndsWith("_2.pst", stores[1]);
                // The first store keeps only the big message; the second gets a folder entry plus
                // the three messages.
                Assert.Equal(new[] { "Inbox.dbx/", "Inbox.dbx/1.eml" }, Entries(stores[0]).Keys.OrderBy(key => key));
                Assert.Equal(4, Entries(stores[1]).Keys.Count(key => key.StartsWith("Inbox.dbx/")));
            }
        }

        [Fact]
        public void NotesDocumentsKeepTheMessagesInTheSourceFolder()
        {
            using (Wizard wizard = new Wizard())
            {
                // Target 10 writes an .nsf directory with one subdirectory per message, each
                // holding Document.txt, Body.html and the attachments.
                string destination = Path.GetDirectoryName(ConvertTests.Convert(wizard, 10, ConvertTests.ThreeMessageDbx(Wizard.NewFolder())));
                string[] documents = Directory.GetDirectories(Directory.GetDirectories(destination, "*.nsf").Single()).OrderBy(path => path).ToArray();
                Assert.Equal(3, documents.Length);
                string items = File.ReadAllText(Path.Combine(documents[0], "Document.txt"));
                // Items are one per line, with header items indented by two spaces.
                foreach (string line in new[] { "Form: Memo", "PostedDate: 2026-12-01", "  Subject: Quarterly report", "  To: bob@example.org", "  From: alice@example.org", "Attachment: report.txt", "Folder: Inbox.dbx" })
                    Assert.Contains(line, items);
                Assert.Contains("The report is attached.", File.ReadAllText(Path.Combine(documents[0], "Body.html")));
                Assert.Equal("report body", File.ReadAllText(Path.Combine(documents[0], "report.txt")).Trim());
                Assert.Contains("  Subject: Contact card", File.ReadAllText(Path.Combine(documents[2], "Document.txt")));
            }
        }
    }
}
