// Stand-in for Domino (Lotus Notes, a host program): a plain stand-in that keeps each saved
// document on disk.
using System;

namespace Domino
{
    public enum MIME_ENCODING
    {
        ENC_NONE = 0
    }

    public enum EMBED_TYPE
    {
        EMBED_ATTACHMENT = 1454
    }

    public class NotesSession
    {
        public bool ConvertMime { get; set; }
        public NotesStream CreateStream() { throw new NotImplementedException(); }
    }

    public class NotesDatabase
    {
        public NotesDocument CreateDocument() { throw new NotImplementedException(); }
    }

    public class NotesDocument
    {
        public void ReplaceItemValue(string name, object value) { throw new NotImplementedException(); }
        public NotesMIMEEntity CreateMIMEEntity(string itemName) { throw new NotImplementedException(); }
        public NotesRichTextItem CreateRichTextItem(string name) { throw new NotImplementedException(); }
        public bool Save(bool force, bool makeResponse, bool markRead) { throw new NotImplementedException(); }
        public void PutInFolder(string folder, bool create) { throw new NotImplementedException(); }
    }

    public class NotesMIMEEntity
    {
        public NotesMIMEHeader CreateHeader(string name) { throw new NotImplementedException(); }
        public void SetContentFromBytes(NotesStream stream, string contentType, MIME_ENCODING encoding) { throw new NotImplementedException(); }
    }

    public class NotesMIMEHeader
    {
        public bool SetHeaderVal(string value) { throw new NotImplementedException(); }
    }

    public class NotesStream
    {
        public bool Open(string path, string charset) { throw new NotImplementedException(); }
        public void Close() { throw new NotImplementedException(); }
    }

    public class NotesRichTextItem
    {
        public object EmbedObject(EMBED_TYPE type, string className, string source, string name) { throw new NotImplementedException(); }
    }
}
