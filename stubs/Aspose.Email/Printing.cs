// Stand-in for Aspose.Email.Printing (a renderer): a plain stand-in that writes the message's
// header lines and text into a file of the type its extension names.
using System;
using System.Drawing;
using System.Drawing.Imaging;
using System.IO;
using System.Net;
using System.Text.RegularExpressions;

namespace Aspose.Email.Printing
{
    public enum MessageFormattingFlags
    {
        None
    }

    public enum PrintFormat
    {
        Tiff
    }

    public class MailPrinter
    {
        public MessageFormattingFlags FormattingFlags { get; set; }

        public void Print(MailMessage message, string path, PrintFormat format)
        {
            // Only HtmlBody is read, so a message with just a plain-text body prints its header
            // lines alone in this stub, whereas Aspose's printer renders the body either way.
            string body = Regex.Replace(message.HtmlBody ?? string.Empty, "<(head|style|script)[^>]*>.*?</\\1>", string.Empty, RegexOptions.Singleline | RegexOptions.IgnoreCase);
            body = WebUtility.HtmlDecode(Regex.Replace(Regex.Replace(body, "<br\\s*/?>|</p>|</div>", "\n", RegexOptions.IgnoreCase), "<[^>]*>", string.Empty));
            string text = "From: " + message.From + "\nTo: " + message.To + "\nDate: " + message.Date + "\nSubject: " + message.Subject + "\n\n" + body;
            using (Font font = new Font(FontFamily.GenericSansSerif, 11f))
            {
                SizeF size;
                using (Bitmap measure = new Bitmap(1, 1))
                using (Graphics graphics = Graphics.FromImage(measure))
                    size = graphics.MeasureString(text, font, 1160);
                using (Bitmap page = new Bitmap(1240, Math.Max(1754, (int)size.Height + 80)))
                {
                    using (Graphics graphics = Graphics.FromImage(page))
                    {
                        graphics.Clear(Color.White);
                        graphics.DrawString(text, font, Brushes.Black, new RectangleF(40, 40, 1160, size.Height + 1));
                    }
                    page.Save(path.Replace('\\', Path.DirectorySeparatorChar), ImageFormat.Tiff);
                }
            }
        }
    }
}
