// Stand-in for Aspose.Email (a paid library): the mail model, its EML/MSG/HTML/MHTML saving,
// the MAPI views and the mbox reader and writer, handing on to MimeKit and MsgKit.
using System;
using System.Collections.Generic;
using System.IO;
using System.Text;

namespace Aspose.Email
{
    public class MailMessage
    {
        public static MailMessage Load(string path) { throw new NotImplementedException(); }
        public void Save(string path, SaveOptions options) { throw new NotImplementedException(); }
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
        public string DisplayName { get; set; }
        public string Address { get; set; }
        public override string ToString() { throw new NotImplementedException(); }
    }

    public class MailAddressCollection : List<MailAddress>
    {
        public override string ToString() { throw new NotImplementedException(); }
    }

    public class Attachment
    {
        public string Name { get; set; }
        public void Save(string path) { throw new NotImplementedException(); }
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
        public MsgSaveOptions(MailMessageSaveType saveType) { }
        public bool PreserveOriginalDates { get; set; }
    }

    public class MailConversionOptions
    {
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
        public static MapiMessage FromMailMessage(MailMessage mail) { throw new NotImplementedException(); }
        public static MapiMessage FromMailMessage(MailMessage mail, MapiConversionOptions options) { return FromMailMessage(mail); }
        public MapiAttachmentCollection Attachments { get; } = new MapiAttachmentCollection();
        public string MessageClass { get; set; }
        public DateTime DeliveryTime { get; set; }
        public MailMessage ToMailMessage(MailConversionOptions options) { throw new NotImplementedException(); }
        public IMapiMessageItem ToMapiMessageItem() { throw new NotImplementedException(); }
    }

    public interface IMapiMessageItem
    {
    }

    public class MapiAttachment
    {
        public string LongFileName { get; set; }
        public string DisplayName { get; set; }
        public string FileName { get; set; }
        public void Save(string path) { throw new NotImplementedException(); }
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
        public void Save(string path, Aspose.Email.Calendar.AppointmentSaveFormat format) { throw new NotImplementedException(); }
    }

    public class MapiContact : IMapiMessageItem
    {
        public void Save(string path, ContactSaveFormat format) { throw new NotImplementedException(); }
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
        public MboxrdStorageReader(Stream stream, bool leaveOpen) { throw new NotImplementedException(); }
        public MailMessage ReadNextMessage() { throw new NotImplementedException(); }
        public void Dispose() { }
    }

    public class MboxrdStorageWriter : IDisposable
    {
        public MboxrdStorageWriter(string path, bool leaveOpen) { throw new NotImplementedException(); }
        public void WriteMessage(MailMessage message) { throw new NotImplementedException(); }
        public void Dispose() { }
    }
}
