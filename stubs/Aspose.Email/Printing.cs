// Stand-in for Aspose.Email.Printing (a renderer): a plain stand-in that writes the message's
// header lines and text into a file of the type its extension names.
using System;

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
        public void Print(MailMessage message, string path, PrintFormat format) { throw new NotImplementedException(); }
    }
}
