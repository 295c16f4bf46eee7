/*
 * Checks that a DBX whose index node is damaged is still converted, into .eml files with sender,
 * recipients and attachment intact. The file comes from Dbx.Write, then the node's first field is
 * overwritten. ReadFolderStructure with target 2 writes the messages into a folder as One.eml and
 * Two.eml, which MimeKit parses.
 */
using System;
using System.IO;
using System.Linq;
using MimeKit;
using Xunit;

namespace PSTConverterWizard.Tests
{
    public class MailTests
    {
        [Fact]
        public void DbxWithCorruptIndexIsConvertedThroughTheExtractor()
        {
            string folder = Wizard.NewFolder();
            string path = Path.Combine(folder, "corrupt.dbx");
            // A 600-byte text part makes the message span several 512-byte blocks, and the base64
            // attachment decodes to the bytes 1, 2, 3, 4.
            string attached = "Content-Type: multipart/mixed; boundary=\"b\"\r\n\r\n--b\r\nContent-Type: text/plain\r\n\r\n"
                + new string('x', 600) + "\r\n--b\r\nContent-Type: application/octet-stream\r\nContent-Disposition: attachment; filename=\"data.bin\"\r\n"
                + "Content-Transfer-Encoding: base64\r\n\r\nAQIDBA==\r\n--b--\r\n";
            Dbx.Write(path, Dbx.Message("One", "Ann <ann@example.org>", "bob@example.org", "Cc: cy@example.org\r\n", attached),
                Dbx.Message("Two", "ann@example.org", "dee@example.org"));
            using (FileStream stream = new FileStream(path, FileMode.Open))
            {
                // Offset 512 is the index node that Dbx.Write places there. Its first field should
                // repeat its own offset, and 4242 breaks that; ReaderTests shows that the reader
                // then throws.
                stream.Seek(512, SeekOrigin.Begin);
                stream.Write(BitConverter.GetBytes(4242), 0, 4);
            }
            string output = Path.Combine(folder, "out");
            Directory.CreateDirectory(output);
            using (Wizard wizard = new Wizard())
            {
                // Arguments follow ReadFolderStructure's order as the other tests use it: target,
                // folder, output directory, source path, folder name, then four nulls.
                wizard.Call("ReadFolderStructure", 2, null, output, path.Replace('/', '\\'), "", null, null, null, null);
            }
            MimeMessage one = MimeMessage.Load(Path.Combine(output, "One.eml"));
            Assert.Equal("Ann", one.From.Mailboxes.Single().Name);
            Assert.Equal("ann@example.org", one.From.Mailboxes.Single().Address);
            Assert.Equal("bob@example.org", one.To.ToString());
            Assert.Equal("cy@example.org", one.Cc.ToString());
            MimePart attachment = (MimePart)one.Attachments.Single();
            Assert.Equal("data.bin", attachment.FileName);
            MemoryStream content = new MemoryStream();
            attachment.Content.DecodeTo(content);
            Assert.Equal(new byte[] { 1, 2, 3, 4 }, content.ToArray());
            Assert.Equal("dee@example.org", MimeMessage.Load(Path.Combine(output, "Two.eml")).To.ToString());
        }
    }
}
