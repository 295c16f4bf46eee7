// Stand-in for Domino (Lotus Notes, a host program): a plain stand-in that keeps each saved
// document on disk. A database is a folder; each saved document is a numbered folder in it with
// Document.txt (its items, its MIME entities with their headers, its embedded files and the
// folder it was put in), a file with each MIME entity's content and the embedded files.
using System;
using System.Collections.Generic;
using System.IO;
using System.Text;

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

        public NotesDatabase GetDatabase(string server, string path, bool createOnFail)
        {
            if (createOnFail)
                Directory.CreateDirectory(path);
            return new NotesDatabase(path);
        }

        public NotesStream CreateStream() { return new NotesStream(); }
    }

    public class NotesDatabase
    {
        internal readonly string Folder;

        internal NotesDatabase(string path)
        {
            Folder = path;
        }

        public NotesDocument CreateDocument() { return new NotesDocument(this); }
    }

    public class NotesDocument
    {
        private readonly NotesDatabase database;
        private readonly Dictionary<string, string> items = new Dictionary<string, string>();
        private readonly List<NotesMIMEEntity> entities = new List<NotesMIMEEntity>();
        private readonly List<Tuple<string, string, byte[]>> embeddedFiles = new List<Tuple<string, string, byte[]>>();
        private string folder;
        private string path;

        internal NotesDocument(NotesDatabase database)
        {
            this.database = database;
        }

        public void ReplaceItemValue(string name, object value)
        {
            items[name] = value is DateTime ? ((DateTime)value).ToString("yyyy-MM-dd HH:mm:ss") : Convert.ToString(value);
        }

        public NotesMIMEEntity CreateMIMEEntity(string itemName)
        {
            NotesMIMEEntity entity = new NotesMIMEEntity(itemName);
            entities.Add(entity);
            return entity;
        }

        public NotesRichTextItem CreateRichTextItem(string name) { return new NotesRichTextItem(this, name); }

        internal void AddFile(string itemName, string fileName, byte[] content)
        {
            embeddedFiles.Add(Tuple.Create(itemName, fileName, content));
        }

        /// <summary>
        /// Its three flags are ignored and it always returns true; the first save takes the next
        /// numbered folder, and later saves rewrite that same folder.
        /// </summary>
        public bool Save(bool force, bool makeResponse, bool markRead)
        {
            if (path == null)
                path = Path.Combine(database.Folder, (Directory.GetDirectories(database.Folder).Length + 1).ToString());
            Write();
            return true;
        }

        /// <summary>
        /// The create flag is ignored: only the folder name is kept, and it is written now if the
        /// document was already saved, otherwise on its first save.
        /// </summary>
        public void PutInFolder(string folder, bool create)
        {
            this.folder = folder;
            if (path != null)
                Write();
        }

        private void Write()
        {
            Directory.CreateDirectory(path);
            StringBuilder text = new StringBuilder();
            foreach (KeyValuePair<string, string> item in items)
                text.AppendLine(item.Key + ": " + item.Value);
            foreach (NotesMIMEEntity entity in entities)
            {
                string fileName = entity.Name + (entity.ContentType.StartsWith("text/html") ? ".html" : ".txt");
                text.AppendLine(entity.Name + ": " + entity.ContentType + " (" + fileName + ")");
                foreach (NotesMIMEHeader header in entity.Headers)
                    text.AppendLine("  " + header.Name + ": " + header.Value);
                File.WriteAllBytes(Path.Combine(path, fileName), entity.Content);
            }
            foreach (Tuple<string, string, byte[]> file in embeddedFiles)
            {
                text.AppendLine(file.Item1 + ": " + file.Item2);
                File.WriteAllBytes(Path.Combine(path, file.Item2), file.Item3);
            }
            if (folder != null)
                text.AppendLine("Folder: " + folder);
            File.WriteAllText(Path.Combine(path, "Document.txt"), text.ToString());
        }
    }

    public class NotesMIMEEntity
    {
        internal readonly string Name;
        internal readonly List<NotesMIMEHeader> Headers = new List<NotesMIMEHeader>();
        internal string ContentType = "text/plain";
        internal byte[] Content = new byte[0];

        internal NotesMIMEEntity(string name)
        {
            Name = name;
        }

        public NotesMIMEHeader CreateHeader(string name)
        {
            NotesMIMEHeader header = new NotesMIMEHeader(name);
            Headers.Add(header);
            return header;
        }

        /// <summary>
        /// The encoding argument is ignored; the content is read, at this call, from the file the
        /// stream was opened on.
        /// </summary>
        public void SetContentFromBytes(NotesStream stream, string contentType, MIME_ENCODING encoding)
        {
            ContentType = contentType;
            Content = File.ReadAllBytes(stream.FilePath);
        }
    }

    public class NotesMIMEHeader
    {
        internal readonly string Name;
        internal string Value = string.Empty;

        internal NotesMIMEHeader(string name)
        {
            Name = name;
        }

        public bool SetHeaderVal(string value)
        {
            Value = value;
            return true;
        }
    }

    public class NotesStream
    {
        internal string FilePath;

        public bool Open(string path, string charset)
        {
            FilePath = path;
            return true;
        }

        public void Close()
        {
            FilePath = null;
        }
    }

    public class NotesRichTextItem
    {
        private readonly NotesDocument document;
        private readonly string name;

        internal NotesRichTextItem(NotesDocument document, string name)
        {
            this.document = document;
            this.name = name;
        }

        /// <summary>
        /// The embed type, class name and name arguments are ignored; the file is stored under the
        /// source path's own file name.
        /// </summary>
        public void EmbedObject(EMBED_TYPE type, string className, string source, string name)
        {
            document.AddFile(this.name, source.Substring(source.LastIndexOfAny(new[] { '\\', '/' }) + 1), File.ReadAllBytes(source));
        }
    }
}
