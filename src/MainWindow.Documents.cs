/*
 * Turns one message into a plain-text file by saving it as HTML to a temporary file, stripping
 * that markup to text, and writing it in UTF-8 after lines for sender, recipients, copies, date
 * and subject.
 */
using System;
using System.IO;
using System.Net;
using System.Text;
using System.Text.RegularExpressions;
using Aspose.Email;
using Aspose.Email.Mapi;
using PstReader;

namespace PSTConverterWizard
{
    public partial class MainWindow
    {
        // Writes the message as a text document: its header lines, then the text of its body.
        private void ExportMessageAsDocument(MailMessage mail, MapiMessage message, string outputPath, string folderPath)
        {
            string htmlPath = tempFolderPath + Guid.NewGuid().ToString("N") + ResourceStrings.GetString(30872);
            mail.Save(htmlPath, SaveOptions.DefaultHtml);
            // Head, style and script elements are removed along with their contents first;
            // otherwise their text would survive the tag stripping below. The backreference makes
            // each match end at the same tag name it opened with.
            string body = Regex.Replace(File.ReadAllText(htmlPath), "<(head|style|script)[^>]*>.*?</\\1>", string.Empty, RegexOptions.Singleline | RegexOptions.IgnoreCase);
            // Breaks and paragraph or div ends become newlines before all other tags are dropped.
            // Entities are decoded last, so a decoded '<' is never taken for a tag.
            body = WebUtility.HtmlDecode(Regex.Replace(Regex.Replace(body, "<br\\s*/?>|</p>|</div>", Environment.NewLine, RegexOptions.IgnoreCase), "<[^>]*>", string.Empty));
            File.Delete(htmlPath);
            StringBuilder document = new StringBuilder();
            document.AppendLine(ResourceStrings.GetString(31173) + mail.From);
            document.AppendLine(ResourceStrings.GetString(31194) + mail.To);
            // The copy line is written only when the message has at least one CC address.
            if (mail.CC.Count > 0)
                document.AppendLine(ResourceStrings.GetString(31211) + mail.CC);
            document.AppendLine(ResourceStrings.GetString(31131) + mail.Date);
            document.AppendLine(ResourceStrings.GetString(31247) + mail.Subject);
            document.AppendLine();
            document.Append(body.Trim());
            File.WriteAllText(outputPath, document.ToString(), Encoding.UTF8);
        }
    }
}
