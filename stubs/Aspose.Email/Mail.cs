// Stand-in for Aspose.Email (a paid library): the mail model, its EML/MSG/HTML/MHTML saving,
// the MAPI views and the mbox reader and writer, handing on to MimeKit and MsgKit.
using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Net;
using System.Text;
using MimeKit;

namespace Aspose.Email
{
    public class MailMessage
    {
        private readonly List<Attachment> loadedAttachments;

        internal MailMessage(MimeMessage mime)
        {
            Mime = mime;
            HtmlBody = mime.HtmlBody;
            Date = mime.Date == DateTimeOffset.MinValue ? DateTime.MinValue : mime.Date.LocalDateTime;
            From = mime.From.Mailboxes.Select(MailAddress.From).FirstOrDefault();
            To.AddRange(mime.To.Mailboxes.Select(MailAddress.From));
            CC.AddRange(mime.Cc.Mailboxes.Select(MailAddress.From));
            Bcc.AddRange(mime.Bcc.Mailboxes.Select(MailAddress.From));
            Subject = mime.Subject;
            Attachments.AddRange(mime.Attachments.Select(entity => new Attachment(entity)));
            loadedAttachments = new List<Attachment>(Attachments);
        }

        // The MIME message, without the attachments removed from Attachments.
        internal MimeMessage Mime { get; }

        /// <summary>
        /// Only MIME input is parsed here, whereas Aspose's MailMessage.Load also detects other
        /// formats such as MSG.
        /// </summary>
        public static MailMessage Load(string path) { return new MailMessage(MimeMessage.Load(path)); }

        public void Save(string path, SaveOptions options)
        {
            if (options is MsgSaveOptions)
                SaveMsg(path);
            else if (options == SaveOptions.DefaultHtml)
                File.WriteAllText(path, HtmlFragment());
            else if (options == SaveOptions.DefaultMhtml)
                SaveMhtml(path);
            else
                ToMime().WriteTo(path);
        }

        internal MimeMessage ToMime()
        {
            foreach (Attachment removed in loadedAttachments.Where(attachment => !Attachments.Contains(attachment)).ToList())
            {
                MimeIterator iterator = new MimeIterator(Mime);
                while (iterator.MoveNext())
                {
                    if (iterator.Current == removed.Entity && iterator.Parent is Multipart parent)
                    {
                        parent.Remove(removed.Entity);
                        break;
                    }
                }
                loadedAttachments.Remove(removed);
            }
            return Mime;
        }

        private string HtmlFragment()
        {
            if (HtmlBody == null)
                return "<pre>" + WebUtility.HtmlEncode(Mime.TextBody ?? string.Empty) + "</pre>";
            int body = HtmlBody.IndexOf("<body", StringComparison.OrdinalIgnoreCase);
            int start = body == -1 ? -1 : HtmlBody.IndexOf('>', body);
            int end = HtmlBody.LastIndexOf("</body", StringComparison.OrdinalIgnoreCase);
            if (start == -1)
                return HtmlBody;
            return end > start ? HtmlBody.Substring(start + 1, end - start - 1) : HtmlBody.Substring(start + 1);
        }

        private void SaveMhtml(string path)
        {
            MimeMessage mhtml = new MimeMessage(Mime.Headers);
            MultipartRelated related = new MultipartRelated();
            related.Add(new TextPart("html") { Text = HtmlBody ?? "<html><body>" + HtmlFragment() + "</body></html>" });
            foreach (MimePart resource in Mime.BodyParts.OfType<MimePart>())
            {
                if (!resource.IsAttachment && (resource.ContentId != null || resource.ContentLocation != null) && !(resource is TextPart))
                    related.Add(resource);
            }
            mhtml.Body = related;
            mhtml.WriteTo(path);
        }

        private void SaveMsg(string path)
        {
            MsgKit.Sender sender = new MsgKit.Sender(From?.Address ?? string.Empty, From?.DisplayName ?? From?.Address ?? string.Empty);
            using (MsgKit.Email email = new MsgKit.Email(sender, Subject ?? string.Empty))
            {
                foreach (MailAddress address in To)
                    email.Recipients.AddTo(address.Address, address.DisplayName ?? address.Address);
                foreach (MailAddress address in CC)
                    email.Recipients.AddCc(address.Address, address.DisplayName ?? address.Address);
                foreach (MailAddress address in Bcc)
                    email.Recipients.AddBcc(address.Address, address.DisplayName ?? address.Address);
                email.BodyText = Mime.TextBody;
                email.BodyHtml = HtmlBody;
                if (Mime.Date != DateTimeOffset.MinValue)
                    email.SentOn = Mime.Date.UtcDateTime;
                email.InternetMessageId = Mime.MessageId;
                foreach (Attachment attachment in Attachments)
                {
                    MemoryStream content = new MemoryStream();
                    attachment.WriteTo(content);
                    content.Position = 0;
                    try
                    {
                        email.Attachments.Add(content, attachment.Name ?? "attachment");
                    }
                    catch (MsgKit.Exceptions.MKAttachmentExists)
                    {
                    }
                }
                email.Save(path);
            }
        }

        /// <summary>
        /// Neither encoding is read by any save here, whereas Aspose applies them when encoding the
        /// body and subject.
        /// </summary>
        public Encoding BodyEncoding { get; set; }
        public Encoding SubjectEncoding { get; set; }
        public string HtmlBody { get; set; }
        public DateTime Date { get; set; }
        public MailAddress From { get; set; }
        public MailAddressCollection To { get; } = new MailAddressCollection();
        public MailAddressCollection CC { get; } = new MailAddressCollection();
        public MailAddressCollection Bcc { get; } = new MailAddressCollection();
        public string Subject { get; set; }
        public AttachmentCollection Attachments { get; } = new AttachmentCollection();
    }

    public class MailAddress
    {
        internal static MailAddress From(MailboxAddress mailbox)
        {
            return new MailAddress { DisplayName = string.IsNullOrEmpty(mailbox.Name) ? null : mailbox.Name, Address = mailbox.Address };
        }

        public string DisplayName { get; set; }
        public string Address { get; set; }
        public override string ToString() { return Address; }
    }

    public class MailAddressCollection : List<MailAddress>
    {
        public override string ToString() { return string.Join(", ", this.Select(address => address.ToString())); }
    }

    public class Attachment
    {
        internal Attachment(MimeEntity entity)
        {
            Entity = entity;
            Name = entity.ContentDisposition?.FileName ?? entity.ContentType.Name;
        }

        internal MimeEntity Entity { get; }
        public string Name { get; set; }

        public void Save(string path)
        {
            using (FileStream file = File.Create(path))
                WriteTo(file);
        }

        internal void WriteTo(Stream stream)
        {
            if (Entity is MessagePart message)
                message.Message.WriteTo(stream);
            else
                ((MimePart)Entity).Content.DecodeTo(stream);
        }
    }

    public class AttachmentCollection : List<Attachment>
    {
    }

    public class SaveOptions
    {
        public static SaveOptions DefaultEml { get; } = new SaveOptions();
        public static SaveOptions DefaultMsgUnicode { get; } = new MsgSaveOptions(MailMessageSaveType.OutlookMessageFormatUnicode);
        public static SaveOptions DefaultHtml { get; } = new SaveOptions();
        public static SaveOptions DefaultMhtml { get; } = new SaveOptions();
    }

    public enum MailMessageSaveType
    {
        OutlookMessageFormatUnicode
    }

    public class MsgSaveOptions : SaveOptions
    {
        /// <summary>
        /// The save type is ignored, and so is PreserveOriginalDates: SaveMsg always writes a
        /// Unicode MSG and sets the sent date whenever the message has one. Aspose honours both
        /// settings.
        /// </summary>
        public MsgSaveOptions(MailMessageSaveType saveType) { }
        public bool PreserveOriginalDates { get; set; }
    }

    public class MailConversionOptions
    {
        /// <summary>
        /// ConvertAsTnef is never read here, while Aspose uses it to decide on TNEF encoding during
        /// conversion.
        /// </summary>
        public bool ConvertAsTnef { get; set; }
    }
}

namespace Aspose.Email.Calendar
{
    public enum AppointmentSaveFormat
    {
        Ics
    }
}

namespace Aspose.Email.Mapi
{
    public class MapiMessage : IMapiMessageItem
    {
        private MailMessage mail;

        public static MapiMessage FromMailMessage(MailMessage mail)
        {
            MapiMessage message = new MapiMessage { mail = mail, DeliveryTime = mail.Date, MessageClass = "IPM.Note" };
            message.Attachments.AddRange(mail.Attachments.Select(attachment => new MapiAttachment(attachment)));
            TextPart calendar = message.FindPart("calendar");
            if (calendar != null)
                message.MessageClass = calendar.Text.IndexOf("METHOD:REQUEST", StringComparison.OrdinalIgnoreCase) >= 0 ? "IPM.Schedule.Meeting.Request" : "IPM.Appointment";
            else if (message.FindPart("vcard") != null || message.FindPart("x-vcard") != null)
                message.MessageClass = "IPM.Contact";
            return message;
        }

        /// <summary>
        /// The conversion options are ignored here, unlike Aspose, which uses them to pick the MAPI
        /// format.
        /// </summary>
        public static MapiMessage FromMailMessage(MailMessage mail, MapiConversionOptions options) { return FromMailMessage(mail); }
        public MapiAttachmentCollection Attachments { get; } = new MapiAttachmentCollection();
        public string MessageClass { get; set; }
        public DateTime DeliveryTime { get; set; }
        /// <summary>
        /// This returns the very MailMessage the MapiMessage was made from and ignores the options.
        /// Aspose builds a new converted message instead.
        /// </summary>
        public MailMessage ToMailMessage(MailConversionOptions options) { return mail; }

        public IMapiMessageItem ToMapiMessageItem()
        {
            TextPart calendar = FindPart("calendar");
            if (calendar != null)
                return new MapiCalendar(calendar.Text);
            TextPart contact = FindPart("vcard") ?? FindPart("x-vcard");
            if (contact != null)
                return new MapiContact(contact.Text);
            return this;
        }

        private TextPart FindPart(string subtype)
        {
            return mail.Mime.BodyParts.OfType<TextPart>().FirstOrDefault(part => part.ContentType.IsMimeType("text", subtype));
        }
    }

    public interface IMapiMessageItem
    {
    }

    public class MapiAttachment
    {
        private readonly Attachment attachment;

        internal MapiAttachment(Attachment attachment)
        {
            this.attachment = attachment;
            LongFileName = DisplayName = FileName = attachment.Name;
        }

        public string LongFileName { get; set; }
        public string DisplayName { get; set; }
        public string FileName { get; set; }
        public void Save(string path) { attachment.Save(path); }
    }

    public class MapiAttachmentCollection : List<MapiAttachment>
    {
    }

    public class MapiConversionOptions
    {
        public static MapiConversionOptions UnicodeFormat { get; } = new MapiConversionOptions();
    }

    public class MapiCalendar : IMapiMessageItem
    {
        private readonly string text;

        internal MapiCalendar(string text) { this.text = text; }

        public void Save(string path, Aspose.Email.Calendar.AppointmentSaveFormat format) { File.WriteAllText(path, text); }
    }

    public class MapiContact : IMapiMessageItem
    {
        private readonly string text;

        internal MapiContact(string text) { this.text = text; }

        public void Save(string path, ContactSaveFormat format) { File.WriteAllText(path, text); }
    }

    public enum ContactSaveFormat
    {
        VCard
    }
}

namespace Aspose.Email.Storage.Mbox
{
    public class MboxrdStorageReader : IDisposable
    {
        private readonly Stream stream;
        private readonly bool leaveOpen;
        private long offset;

        public MboxrdStorageReader(Stream stream, bool leaveOpen)
        {
            this.stream = stream;
            this.leaveOpen = leaveOpen;
        }

        // Reads the message that starts at the reader's own offset and leaves the stream at its end.
        public MailMessage ReadNextMessage()
        {
            stream.Seek(offset, SeekOrigin.Begin);
            MemoryStream message = new MemoryStream();
            long lineStart = offset;
            byte[] line;
            while ((line = ReadLine()) != null)
            {
                if (IsFromLine(line, 0))
                {
                    if (lineStart > offset)
                        break;
                }
                else
                {
                    int start = line[0] == '>' && IsFromLine(line, line.TakeWhile(b => b == '>').Count()) ? 1 : 0;
                    message.Write(line, start, line.Length - start);
                }
                lineStart += line.Length;
            }
            offset = lineStart;
            stream.Seek(offset, SeekOrigin.Begin);
            byte[] bytes = message.ToArray();
            if (bytes.All(b => b == '\r' || b == '\n' || b == ' ' || b == '\t'))
                return null;
            int length = bytes.Length;
            if (length >= 2 && bytes[length - 1] == '\n' && bytes[length - 2] == '\n')
                length--;
            else if (length >= 4 && Encoding.ASCII.GetString(bytes, length - 4, 4) == "\r\n\r\n")
                length -= 2;
            return new MailMessage(MimeMessage.Load(new MemoryStream(bytes, 0, length)));
        }

        private byte[] ReadLine()
        {
            List<byte> line = new List<byte>();
            int value;
            while ((value = stream.ReadByte()) != -1)
            {
                line.Add((byte)value);
                if (value == '\n')
                    break;
            }
            return line.Count == 0 ? null : line.ToArray();
        }

        private static bool IsFromLine(byte[] line, int start)
        {
            return line.Length >= start + 5 && Encoding.ASCII.GetString(line, start, 5) == "From ";
        }

        public void Dispose()
        {
            if (!leaveOpen)
                stream.Dispose();
        }
    }

    public class MboxrdStorageWriter : IDisposable
    {
        private readonly FileStream stream;

        public MboxrdStorageWriter(string path, bool leaveOpen)
        {
            stream = new FileStream(path, FileMode.Create);
        }

        public void WriteMessage(MailMessage message)
        {
            DateTime date = message.Date == DateTime.MinValue ? DateTime.UtcNow : message.Date.ToUniversalTime();
            string separator = "From " + (message.From?.Address ?? "MAILER-DAEMON") + " " + date.ToString("ddd MMM dd HH:mm:ss yyyy", CultureInfo.InvariantCulture) + "\n";
            MemoryStream content = new MemoryStream();
            FormatOptions options = FormatOptions.Default.Clone();
            options.NewLineFormat = NewLineFormat.Unix;
            message.ToMime().WriteTo(options, content);
            StringBuilder text = new StringBuilder(separator);
            content.Position = 0;
            StreamReader reader = new StreamReader(content, Encoding.GetEncoding("iso-8859-1"));
            string line;
            while ((line = reader.ReadLine()) != null)
            {
                if (line.TrimStart('>').StartsWith("From ", StringComparison.Ordinal))
                    text.Append('>');
                text.Append(line).Append('\n');
            }
            text.Append('\n');
            byte[] bytes = Encoding.GetEncoding("iso-8859-1").GetBytes(text.ToString());
            stream.Write(bytes, 0, bytes.Length);
        }

        public void Dispose() { stream.Dispose(); }
    }
}
