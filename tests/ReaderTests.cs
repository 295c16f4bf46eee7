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
                stream.Write(BitConverter.GetBytes(4242), 0, 4);
            }
            IndexOutOfRangeException error = Assert.Throws<IndexOutOfRangeException>(() => new PstFileReader().OpenFile(path));
            Assert.Equal(string.Format(ResourceStrings.GetString(1), 4242, 512), error.Message);
            Assert.Contains("4242", error.Message);
            Assert.Contains("512", error.Message);
        }
    }
}
