/*
 * Lets tests reach into MainWindow. Get, Set and Call find fields, properties and methods of any
 * visibility by name, so tests run the window's own handlers. A timer started in the constructor
 * closes every open message box every 100 ms, recording its text in Messages and returning Answer.
 * It fires only while this thread pumps messages, which is why waiting tests call
 * Application.DoEvents. Dbx writes the DBX files the tests use as sources.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Reflection;
using System.Text;
using System.Windows.Forms;
using PSTConverterWizard;

namespace PSTConverterWizard.Tests
{
    // Drives MainWindow through its own members, as the program joins them.
    public sealed class Wizard : IDisposable
    {
        private const BindingFlags Members = BindingFlags.Instance | BindingFlags.NonPublic | BindingFlags.Public;
        /// <summary>
        /// A Windows Forms timer ticks on the thread that created it, and only while that thread
        /// pumps messages.
        /// </summary>
        private readonly Timer messageBoxCloser = new Timer { Interval = 100 };

        public MainWindow Window { get; } = new MainWindow();
        // Texts of the message boxes that the window showed, closed with Answer.
        public List<string> Messages { get; } = new List<string>();
        public DialogResult Answer { get; set; } = DialogResult.OK;

        public Wizard()
        {
            // The installation path ends with exactly one separator, since the window appends file
            // names such as the report straight onto it.
            Set("strInstallationPath", AppDomain.CurrentDomain.BaseDirectory.TrimEnd(Path.DirectorySeparatorChar) + Path.DirectorySeparatorChar);
            // Each wizard gets its own temp folder, so runs never share temporary files.
            Set("tempFolderPath", NewFolder() + Path.DirectorySeparatorChar);
            messageBoxCloser.Tick += (sender, e) => CloseMessageBoxes();
            messageBoxCloser.Start();
        }

        public static string NewFolder()
        {
            // The GUID in N format makes each folder name unique; nothing here deletes them.
            string folder = Path.Combine(Path.GetTempPath(), "wizard-tests", Guid.NewGuid().ToString("N"));
            Directory.CreateDirectory(folder);
            return folder;
        }

        public T Get<T>(string name)
        {
            // Fields are tried first, then properties; a name matching neither makes GetProperty
            // return null and the call throws.
            FieldInfo field = typeof(MainWindow).GetField(name, Members);
            if (field != null)
                return (T)field.GetValue(Window);
            return (T)typeof(MainWindow).GetProperty(name, Members).GetValue(Window);
        }

        public void Set(string name, object value)
        {
            // Only fields can be set this way, never properties.
            typeof(MainWindow).GetField(name, Members).SetValue(Window, value);
        }

        public object Call(string name, params object[] args)
        {
            try
            {
                // GetMethod by name alone throws AmbiguousMatchException if the window has
                // overloads of that name; args must match the parameters in count and order.
                return typeof(MainWindow).GetMethod(name, Members).Invoke(Window, args);
            }
            catch (TargetInvocationException e)
            {
                // Rethrowing the inner exception lets Assert.Throws and test output see the
                // window's own exception type; its trace then begins here.
                throw e.InnerException;
            }
        }

        // Chooses a target by its operationMode, through the target list.
        public void ChooseTarget(int operationMode)
        {
            ComboBox targets = Get<ComboBox>("targetComboBox");
            // targetNames is indexed by operationMode, so names[25] is the item that selects mode
            // 25.
            string[] names = (string[])typeof(MainWindow).GetField("targetNames", BindingFlags.Static | BindingFlags.NonPublic).GetValue(null);
            targets.SelectedItem = names[operationMode];
        }

        private void CloseMessageBoxes()
        {
            // A copy of the open forms is walked, because closing a form changes
            // Application.OpenForms.
            foreach (Form form in new List<Form>(OpenForms()))
            {
                // Only forms with a msgbox_text field count as message boxes; others, such as the
                // main window, are left open.
                FieldInfo text = form.GetType().GetField("msgbox_text", Members);
                if (text == null)
                    continue;
                Messages.Add((string)text.GetValue(form));
                // DialogResult is set before Close, so the code that showed the box receives
                // Answer.
                form.DialogResult = Answer;
                form.Close();
            }
        }

        private static IEnumerable<Form> OpenForms()
        {
            foreach (Form form in Application.OpenForms)
                yield return form;
        }

        public void Dispose()
        {
            // The timer is disposed first, which also stops it.
            messageBoxCloser.Dispose();
            Window.Dispose();
        }
    }

    // Writes Outlook Express .dbx files in the layout that PstFileReader reads.
    public static class Dbx
    {
        public static void Write(string path, params string[] messages)
        {
            // The first 512 bytes are the header. The index node at 512 holds 24 bytes, then a
            // 12-byte entry per message. A 16-byte info record per message follows, and data
            // starts after that: for three messages infos = 572 and data = 620.
            int count = messages.Length;
            int node = 512;
            int infos = node + 24 + 12 * count;
            int data = infos + 16 * count;
            MemoryStream body = new MemoryStream();
            BinaryWriter writer = new BinaryWriter(body);
            // Zero-filling up to data reserves the header, node and info area, so blocks are
            // appended after it and the fixed fields are patched in afterwards.
            writer.Write(new byte[data]);
            int[] dataOffsets = new int[count];
            for (int index = 0; index < count; index++)
            {
                byte[] bytes = Encoding.UTF8.GetBytes(messages[index]);
                dataOffsets[index] = (int)body.Length;
                // Each message is cut into blocks of at most 512 bytes. Each block has a 16-byte
                // header: its own offset, 528, its length and the next block's offset. A 600-byte
                // message gives blocks of 512 and 88.
                for (int start = 0; start < bytes.Length; start += 512)
                {
                    int length = Math.Min(512, bytes.Length - start);
                    int self = (int)body.Length;
                    // The next block starts right after this one's 16-byte header and data; 0
                    // marks the last block.
                    int next = start + length < bytes.Length ? self + 16 + length : 0;
                    body.Seek(0, SeekOrigin.End);
                    writer.Write(self);
                    writer.Write(512 + 16);
                    writer.Write(length);
                    writer.Write(next);
                    writer.Write(bytes, start, length);
                }
            }
            // The fixed fields: a constant at offset 0, the message count at 196 and the index
            // node's offset at 228.
            Put(writer, 0, unchecked((int)0xFE12ADCF));
            Put(writer, 196, count);
            Put(writer, 228, node);
            // The node's first field is its own offset, the field that ReaderTests and MailTests
            // overwrite; the count goes into the bits above the low byte at node + 16, so three
            // gives 768.
            Put(writer, node, node);
            Put(writer, node + 16, count << 8);
            for (int index = 0; index < count; index++)
            {
                int info = infos + 16 * index;
                // Entry i at node + 24 + 12i points to info record i, whose first field repeats
                // its own offset.
                Put(writer, node + 24 + 12 * index, info);
                Put(writer, info, info);
                Put(writer, info + 8, 1 << 16);
                // The message's first block offset goes in the bits above the low byte 0x84; for
                // the first of three messages, 620 << 8 | 0x84 = 158852.
                Put(writer, info + 12, 0x84 | (dataOffsets[index] << 8));
            }
            File.WriteAllBytes(path, body.ToArray());
        }

        private static void Put(BinaryWriter writer, int offset, int value)
        {
            writer.Seek(offset, SeekOrigin.Begin);
            writer.Write(value);
        }

        // A message of more than one 512-byte block.
        public static string Message(string subject, string from, string to, string extraHeaders = "", string body = null)
        {
            // Headers are joined with CRLF and a new Message-ID each time. With no body given, the
            // default is 40 x's plus 30 lines of 27 bytes, so the message spans more than one
            // 512-byte block.
            return "From: " + from + "\r\nTo: " + to + "\r\nSubject: " + subject + "\r\nDate: Tue, 01 Dec 2026 10:00:00 +0000\r\n"
                + "Message-ID: <" + Guid.NewGuid().ToString("N") + "@test>\r\nMIME-Version: 1.0\r\n" + extraHeaders
                + (body ?? "Content-Type: text/plain; charset=utf-8\r\n\r\n" + new string('x', 40) + "\r\n" + string.Concat(System.Linq.Enumerable.Repeat("Line of the message body.\r\n", 30)));
        }
    }
}
