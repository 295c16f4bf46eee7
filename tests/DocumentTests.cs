/*
 * Checks the document-style targets by converting the generated DBX file and reading the results
 * with outside tools: pdftotext and pdfdetach for PDFs, LibreOffice's soffice for Office files,
 * and the raw bytes for TIFF pages. Run starts a tool and returns what it printed.
 */
using System.Diagnostics;
using System.IO;
using System.Text.RegularExpressions;
using Xunit;

namespace PSTConverterWizard.Tests
{
    public class DocumentTests
    {
        private static string Run(string program, string arguments)
        {
            ProcessStartInfo start = new ProcessStartInfo(program, arguments) { UseShellExecute = false, RedirectStandardOutput = true };
            using (Process process = Process.Start(start))
            {
                // Standard output is read to its end before WaitForExit, because a child that
                // fills the redirected pipe would block and the wait would never return.
                string output = process.StandardOutput.ReadToEnd();
                process.WaitForExit();
                return output;
            }
        }

        [Fact]
        public void PdfTargetWritesStampedPdfsWithEmbeddedAttachments()
        {
            using (Wizard wizard = new Wizard())
            {
                string folder = ConvertTests.Convert(wizard, 5, ConvertTests.ThreeMessageDbx(Wizard.NewFolder()));
                // Mode 5 writes only the three PDFs, with no attachment files beside them.
                Assert.Equal(3, Directory.GetFiles(folder).Length);
                foreach (string subject in new[] { "Quarterly report", "Team meeting", "Contact card" })
                {
                    string text = Run("pdftotext", "\"" + Path.Combine(folder, subject + ".pdf") + "\" -");
                    Assert.Contains("Subject: " + subject, text);
                    // Whitespace is stripped because extracted text may split the stamp across
                    // spaces or lines.
                    Assert.Contains("DEMOVERSION", Regex.Replace(text, "\\s", ""));
                }
                // pdfdetach -list shows the files embedded in the PDF, and the attachment must be
                // among them.
                Assert.Contains("report.txt", Run("pdfdetach", "-list \"" + Path.Combine(folder, "Quarterly report.pdf") + "\""));
            }
        }

        [Fact]
        public void OfficeTargetsWriteDocumentsThatHoldTheMessage()
        {
            // text is a separate folder where the documents are gathered for conversion to plain
            // text.
            string source = ConvertTests.ThreeMessageDbx(Wizard.NewFolder()), text = Wizard.NewFolder();
            using (Wizard wizard = new Wizard())
            {
                foreach (int mode in new[] { 13, 8, 20 })
                {
                    string document = Directory.GetFiles(ConvertTests.Convert(wizard, mode, source), "Quarterly report.*")[0];
                    // Every mode names its file Quarterly report.*, so each one is renamed to its
                    // mode number before the next run; soffice then writes 13.txt, 8.txt and
                    // 20.txt from them.
                    File.Move(document, Path.Combine(text, mode + Path.GetExtension(document)));
                }
            }
            // A profile folder under text keeps this soffice run apart from any other LibreOffice
            // profile.
            Run("soffice", "--headless -env:UserInstallation=file://" + text + "/profile --convert-to txt:Text --outdir " + text
                + " " + text + "/13.doc " + text + "/8.rtf " + text + "/20.odt");
            foreach (int mode in new[] { 13, 8, 20 })
            {
                string content = File.ReadAllText(Path.Combine(text, mode + ".txt"));
                Assert.Contains("Subject: Quarterly report", content);
                Assert.Contains("The report is attached.", content);
            }
        }

        [Fact]
        public void PrintedPageAndTextDocumentTargets()
        {
            string source = ConvertTests.ThreeMessageDbx(Wizard.NewFolder());
            using (Wizard wizard = new Wizard())
            {
                string pages = ConvertTests.Convert(wizard, 6, source);
                Assert.True(File.Exists(Path.Combine(pages, "Quarterly report.tif")));
                // Mode 6 writes a TIFF page per message and puts attachments into an Attachment
                // folder.
                Assert.True(File.Exists(Path.Combine(pages, "Attachment", "report.txt")));
                byte[] page = File.ReadAllBytes(Path.Combine(pages, "Team meeting.tif"));
                // II followed by 42 is the little-endian TIFF signature.
                Assert.Equal(new byte[] { 0x49, 0x49, 0x2A, 0 }, new[] { page[0], page[1], page[2], page[3] });
                // Mode 14 names its text files by position, so Message_1 is the first message.
                string document = File.ReadAllText(Path.Combine(ConvertTests.Convert(wizard, 14, source), "Message_1.txt"));
                Assert.Contains("From: alice@example.org", document);
                Assert.Contains("Subject: Quarterly report", document);
                Assert.Contains("The report is attached.", document);
            }
        }
    }
}
