/*
 * Drives the wizard's conversion on a generated three-message DBX file and checks what each target
 * mode writes. ThreeMessageDbx builds the source. Convert picks a target, replaces the wizard's
 * source list and calls its private ConvertFiles with the saving type that MainWindow's
 * targetSavingTypes table gives for the mode. Each test reuses one Wizard for several Convert
 * calls, each into a fresh destination folder, and then reads the output folder named after the
 * source file.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using MimeKit;
using Xunit;

namespace PSTConverterWizard.Tests
{
    public class ConvertTests
    {
        /// <summary>
        /// Twenty lines are appended to each message's text part, so every body runs well past a
        /// single line.
        /// </summary>
        private static readonly string Filler = "\r\n" + string.Concat(Enumerable.Repeat("A line of text to fill the message.\r\n", 20));

        // A DBX file of three messages: one with an attachment named with the sender's folder, a meeting request and a contact card.
        public static string ThreeMessageDbx(string folder)
        {
            // The file name sets the name of the output folder that Convert returns.
            string path = Path.Combine(folder, "Inbox.dbx");
            // The first message's filename parameter holds doubled backslashes inside quotes,
            // which MIME quoting reads back as C:\Reports\report.txt. MessagesBecomeOneFileEach
            // checks that the .eml keeps this name and that the HTML target saves the attachment
            // as just report.txt.
            Dbx.Write(path,
                Dbx.Message("Quarterly report", "alice@example.org", "bob@example.org", "Content-Type: multipart/mixed; boundary=\"b1\"\r\n",
                    "\r\n--b1\r\nContent-Type: text/plain\r\n\r\nThe report is attached." + Filler
                    + "--b1\r\nContent-Type: text/plain\r\nContent-Disposition: attachment; filename=\"C:\\\\Reports\\\\report.txt\"\r\n\r\nreport body\r\n--b1--\r\n"),
                Dbx.Message("Team meeting", "carol@example.org", "dave@example.org", "Content-Type: multipart/mixed; boundary=\"b2\"\r\n",
                    "\r\n--b2\r\nContent-Type: text/plain\r\n\r\nPlease come." + Filler
                    + "--b2\r\nContent-Type: text/calendar; method=REQUEST\r\n\r\nBEGIN:VCALENDAR\r\nVERSION:2.0\r\nMETHOD:REQUEST\r\nBEGIN:VEVENT\r\n"
                    + "UID:meeting-1\r\nDTSTART:20261210T100000Z\r\nDTEND:20261210T110000Z\r\nSUMMARY:Team meeting\r\nEND:VEVENT\r\nEND:VCALENDAR\r\n--b2--\r\n"),
                Dbx.Message("Contact card", "erin@example.org", "frank@example.org", "Content-Type: multipart/mixed; boundary=\"b3\"\r\n",
                    "\r\n--b3\r\nContent-Type: text/plain\r\n\r\nMy card." + Filler
                    + "--b3\r\nContent-Type: text/vcard\r\n\r\nBEGIN:VCARD\r\nVERSION:3.0\r\nFN:Erin Example\r\nEMAIL:erin@example.org\r\nEND:VCARD\r\n--b3--\r\n"));
            return path;
        }

        // Runs the target with operationMode as the start does, on the test's thread.
        public static string Convert(Wizard wizard, int operationMode, params string[] sources)
        {
            // A fresh destination for each call keeps the outputs of earlier modes run on the same
            // wizard from mixing in.
            string destination = Wizard.NewFolder();
            wizard.ChooseTarget(operationMode);
            wizard.Get<List<string>>("srcMboxFiles").Clear();
            // Clear followed by AddRange replaces any earlier list, and the paths are passed with
            // backslashes, as Windows paths, whatever the test's platform.
            wizard.Get<List<string>>("srcMboxFiles").AddRange(sources.Select(source => source.Replace('/', '\\')));
            // targetSavingTypes is a private static array of MainWindow indexed by operation mode,
            // and ConvertFiles receives its entry rather than the mode itself; for mode 2 the call
            // passes savingTypes[2].
            int[] savingTypes = (int[])typeof(MainWindow).GetField("targetSavingTypes", System.Reflection.BindingFlags.Static | System.Reflection.BindingFlags.NonPublic).GetValue(null);
            wizard.Call("ConvertFiles", savingTypes[operationMode], destination);
            // Every test source is named Inbox.dbx, so its output lands in a folder of that name
            // under the destination; notes.dbx gets its own folder beside it.
            return Path.Combine(destination, "Inbox.dbx");
        }

        [Fact]
        public void MessagesBecomeOneFileEach()
        {
            string source = ThreeMessageDbx(Wizard.NewFolder());
            // This .dbx holds 2000 'x' characters and no DBX structure, and the test expects its
            // output folder to exist yet stay empty.
            string notDbx = Path.Combine(Wizard.NewFolder(), "notes.dbx");
            File.WriteAllText(notDbx, new string('x', 2000));
            using (Wizard wizard = new Wizard())
            {
                // The report lives at the installation path joined with a resource string;
                // deleting it first means the log read below holds only this run.
                string report = wizard.Get<string>("strInstallationPath") + PstReader.ResourceStrings.GetString(3218);
                File.Delete(report);
                string folder = Convert(wizard, 2, source, notDbx);
                string[] emls = Directory.GetFiles(folder, "*.eml").OrderBy(name => name).ToArray();
                // Files are named by subject, so sorted order puts Contact card first and
                // Quarterly report, the message with the attachment, at index 1.
                Assert.Equal(new[] { "Contact card.eml", "Quarterly report.eml", "Team meeting.eml" }, emls.Select(Path.GetFileName));
                MimeMessage withAttachment = MimeMessage.Load(emls[1]);
                Assert.Equal("bob@example.org", withAttachment.To.Mailboxes.Single().Address);
                Assert.Equal("C:\\Reports\\report.txt", withAttachment.Attachments.Single().ContentDisposition.FileName);
                Assert.Empty(Directory.GetFiles(Path.Combine(Path.GetDirectoryName(folder), "notes.dbx")));
                string log = File.ReadAllText(report);
                // The log names each source by its backslash path and counts 3 exported of 3 for
                // the DBX file.
                Assert.Contains(PstReader.ResourceStrings.GetString(32322) + source.Replace('/', '\\'), log);
                Assert.Contains("Exported: 3/3", log);
                Assert.Equal(2, wizard.Messages.Count);

                // Later modes reuse the same wizard: mode 3 gives one .emlx and mode 1 one .msg
                // per message.
                Assert.Equal(3, Directory.GetFiles(Convert(wizard, 3, source), "*.emlx").Length);
                Assert.Equal(3, Directory.GetFiles(Convert(wizard, 1, source), "*.msg").Length);
                // Mode 11 writes an HTML page per message, saves attachments under Attach by their
                // bare file name and links to them by that relative path.
                string htmlFolder = Convert(wizard, 11, source);
                Assert.Equal("report body", File.ReadAllText(Path.Combine(htmlFolder, "Attach", "report.txt")).Trim());
                string html = File.ReadAllText(Path.Combine(htmlFolder, "Quarterly report.html"));
                Assert.Contains("Subject: Quarterly report", html);
                Assert.Contains("<a href=\"Attach/report.txt\">report.txt</a>", html);
                Assert.Equal("Team meeting", MimeMessage.Load(Path.Combine(Convert(wizard, 7, source), "Team meeting.mht")).Subject);
                // Mode 9 is expected to set each .eml file's last-write time to a fixed UTC
                // instant rather than to the time of the run.
                Assert.Equal(new DateTime(2026, 12, 1, 10, 0, 0, DateTimeKind.Utc),
                    File.GetLastWriteTimeUtc(Path.Combine(Convert(wizard, 9, source), "Contact card.eml")));
            }
        }

        [Fact]
        public void MessagesBecomeMboxFiles()
        {
            string source = ThreeMessageDbx(Wizard.NewFolder());
            using (Wizard wizard = new Wizard())
            {
                // Modes 4, 12 and 22 must each yield a single .mbox file holding all three
                // messages in the DBX file's order.
                foreach (int operationMode in new[] { 4, 12, 22 })
                {
                    string mbox = Directory.GetFiles(Convert(wizard, operationMode, source), "*.mbox").Single();
                    using (FileStream stream = File.OpenRead(mbox))
                    {
                        MimeParser parser = new MimeParser(stream, MimeFormat.Mbox);
                        List<string> subjects = new List<string>();
                        // The parser in Mbox format reads one message per From_ separator until
                        // the stream ends.
                        while (!parser.IsEndOfStream)
                            subjects.Add(parser.ParseMessage().Subject);
                        Assert.Equal(new[] { "Quarterly report", "Team meeting", "Contact card" }, subjects);
                    }
                }
            }
        }

        [Fact]
        public void MaildirNamesCarryIndexSubjectStoreAndSize()
        {
            string source = ThreeMessageDbx(Wizard.NewFolder());
            using (Wizard wizard = new Wizard())
            {
                // Mode 16 names each file index.subject.store,S=size:2,S, so the first file begins
                // 1.Quarterly report.Inbox,S=.
                string[] files = Directory.GetFiles(Convert(wizard, 16, source)).OrderBy(name => name).ToArray();
                Assert.Equal(3, files.Length);
                Assert.StartsWith("1.Quarterly report.Inbox,S=", Path.GetFileName(files[0]));
                foreach (string file in files)
                    Assert.EndsWith(",S=" + new FileInfo(file).Length + ":2,S", file);
            }
        }

        [Fact]
        public void CalendarContactsAndCsvAreCollected()
        {
            string source = ThreeMessageDbx(Wizard.NewFolder());
            using (Wizard wizard = new Wizard())
            {
                // Mode 17 gathers calendar parts into one Calendars.ics, mode 18 gathers vCards
                // into Contacts.vcf with no calendar data, and mode 19 writes a row per message to
                // Messages.csv.
                string calendar = File.ReadAllText(Path.Combine(Convert(wizard, 17, source), "Calendars.ics"));
                Assert.Contains("SUMMARY:Team meeting", calendar);
                string contacts = File.ReadAllText(Path.Combine(Convert(wizard, 18, source), "Contacts.vcf"));
                Assert.Contains("FN:Erin Example", contacts);
                Assert.DoesNotContain("VCALENDAR", contacts);
                string[] csv = File.ReadAllLines(Path.Combine(Convert(wizard, 19, source), "Messages.csv"));
                Assert.Equal(PstReader.ResourceStrings.GetString(31947), csv[0]);
                // A header line taken from a resource string plus one row per message gives 1 + 3
                // = 4 lines.
                Assert.Equal(4, csv.Length);
                // The quoted fields are sender, recipient, two empty fields, subject, and then the
                // attachment's bare name.
                Assert.Contains("\"alice@example.org\",\"bob@example.org\",\"\",\"\",\"Quarterly report\",\"report.txt\"", csv[1]);
            }
        }
    }
}
