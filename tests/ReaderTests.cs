/*
 * Calls PstFileReader.OpenFile on DBX files from Dbx.Write that are damaged afterwards. A broken
 * index node must throw with both the bad value and the node's offset in the message. A broken
 * message entry only drops that entry, and the returned count covers the entries still read.
 */
using System;
using System.IO;
using PstReader;
using Xunit;

namespace PSTConverterWizard.Tests
{
    public class ReaderTests
    {
        [Fact]
        public void CorruptIndexNodeThrowsNamingBothOffsets()
        {
            string path = Path.Combine(Wizard.NewFolder(), "corrupt.dbx");
            Dbx.Write(path, Dbx.Message("One", "a@example.org", "b@example.org"));
            using (FileStream stream = new FileStream(path, FileMode.Open))
            {
                stream.Seek(512, SeekOrigin.Begin);
                // 4242 replaces the node's self-offset, which Dbx.Write sets to 512.
                stream.Write(BitConverter.GetBytes(4242), 0, 4);
            }
            IndexOutOfRangeException error = Assert.Throws<IndexOutOfRangeException>(() => new PstFileReader().OpenFile(path));
            // The resource format takes the value found first and the offset second.
            Assert.Equal(string.Format(ResourceStrings.GetString(1), 4242, 512), error.Message);
            Assert.Contains("4242", error.Message);
            Assert.Contains("512", error.Message);
        }

        [Fact]
        public void OneBlockMessagesAndEntriesAfterADamagedOneAreRead()
        {
            string path = Path.Combine(Wizard.NewFolder(), "short.dbx");
            // The middle message is short enough to fit one 512-byte block, while the other two
            // span several.
            Dbx.Write(path, Dbx.Message("One", "a@example.org", "b@example.org"), "From: a@example.org\r\nSubject: Short\r\n\r\nHi\r\n",
                Dbx.Message("Three", "a@example.org", "b@example.org"));
            using (PstFileReader reader = new PstFileReader())
                Assert.Equal(3, reader.OpenFile(path));
            using (FileStream stream = new FileStream(path, FileMode.Open))
            {
                // The first entry's message info no longer names its own offset.
                stream.Seek(512 + 24 + 12 * 3, SeekOrigin.Begin);
                // 512 + 24 + 12 * 3 = 572 is where Dbx.Write puts the first info record when there
                // are three messages.
                stream.Write(BitConverter.GetBytes(4242), 0, 4);
            }
            // Two remain: the damaged first entry is skipped and reading goes on with the ones
            // after it.
            using (PstFileReader reader = new PstFileReader())
                Assert.Equal(2, reader.OpenFile(path));
        }
    }
}
