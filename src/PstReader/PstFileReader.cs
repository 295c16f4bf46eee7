/*
 * Walks a binary file's linked index nodes, starting from an offset in its 512-byte header, and
 * collects data blocks as lists of (file position, length) pieces. These blocks can then be read
 * back as text or copied to a file. OpenFile resets the shared block list and visited-node set,
 * checks the header, and drives the recursive ReadIndexNode, ReadEntry and ReadSegments walk.
 * ReadBlock and ExportBlock then index into that list, up to the count OpenFile returned. Every
 * raw read goes through ReadBytesAt, and the file stays open until Dispose, so block reads belong
 * between OpenFile and Dispose.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Text;

namespace PstReader
{
  internal class PstFileReader : IDisposable
  {
    /// <summary>
    /// Compared with the first four header bytes; if they do not match, OpenFile returns -1.
    /// </summary>
    private const int Signature = -32330289;
    /// <summary>
    /// One entry per collected block, each holding pieces with Key as the file position and Value
    /// as the byte count. The list is null until OpenFile runs, so ReadBlock and ExportBlock need
    /// OpenFile first.
    /// </summary>
    private List<BlockSegments> blocks = null;
    /// <summary>
    /// Offsets of index nodes already walked since the last OpenFile, so a node chain that loops
    /// back stops instead of recursing forever.
    /// </summary>
    private HashSet<int> visitedNodes = null;
    private FileStream fileStream = null;
    private BinaryReader reader = null;

    /// <summary>
    /// Returns the number of blocks found, or -1 if the file is missing, is 512 bytes or shorter,
    /// or fails the header checks. A failed check on the root node's own header is not caught here.
    /// </summary>
    internal int OpenFile(string path)
    {
      int count = -1;
      this.CloseFile();
      this.blocks = new List<BlockSegments>();
      this.visitedNodes = new HashSet<int>();
      if (File.Exists(path))
      {
        this.fileStream = File.OpenRead(path);
        if (this.fileStream.Length > 512L)
        {
          this.reader = new BinaryReader(this.fileStream);
          byte[] header = this.reader.ReadBytes(512);
          // Besides the signature, the ints at header offsets 228 and 196 must both be nonzero.
          // The int at 228 is the offset of the root index node.
          if (this.ReadInt32(header, 0) == Signature && (this.ReadInt32(header, 228) == 0 == (this.ReadInt32(header, 196) == 0)) && (this.ReadInt32(header, 228) != 0 && this.ReadInt32(header, 196) != 0))
          {
            this.ReadIndexNode(this.ReadInt32(header, 228), 0, path);
            count = this.blocks.Count;
          }
        }
      }
      return count;
    }

    private void ReadIndexNode(int offset, int parentOffset, string path)
    {
      do
      {
        // HashSet.Add returns false for a node already seen, which ends this chain.
        if (!this.visitedNodes.Add(offset))
          return;
        byte[] header;
        this.ReadBytesAt(offset, out header, 24);
        // Each node starts with its own offset, so a mismatch means this offset does not point at
        // a node.
        if (this.ReadInt32(header, 0) != offset)
          throw new IndexOutOfRangeException(string.Format(ResourceStrings.GetString(1), this.ReadInt32(header, 0), offset));
        if (this.ReadInt32(header, 4) != 0)
          throw new IndexOutOfRangeException(string.Format(ResourceStrings.GetString(46), this.ReadInt32(header, 4)));
        offset += 24;
        // The entry count is bits 8 to 15 of the int at offset 16. For example, 0x0A00 gives 10
        // entries, filling 120 bytes after the 24-byte header.
        int entryCount = this.ReadInt32(header, 16) >> 8 & byte.MaxValue;
        for (int index = 0; index < entryCount; ++index)
        {
          try
          {
            byte[] entry;
            this.ReadBytesAt(offset, out entry, 12);
            // Each 12-byte entry may point to a data entry (first int) and to a child node (second
            // int); zero means there is none.
            if (this.ReadInt32(entry, 0) != 0)
              this.ReadEntry(this.ReadInt32(entry, 0));
            if (this.ReadInt32(entry, 4) != 0)
              this.ReadIndexNode(this.ReadInt32(entry, 4), this.ReadInt32(header, 0), path);
            offset += 12;
            continue;
          }
          catch
          {
            // A failing entry or subtree is skipped and the walk goes on with the next entry. This
            // covers a child node's failed header check and a segment chain that loops.
            offset += 12;
            continue;
          }
        }
        parentOffset = this.ReadInt32(header, 0);
        // The int at offset 8 links to the next sibling node, and zero ends the chain.
        offset = this.ReadInt32(header, 8);
      }
      while (offset != 0);
    }

    /// <summary>
    /// Reads an entry's 4-byte properties (a tag byte followed by a 24-bit value) to find where its
    /// data starts, then passes that offset to ReadSegments.
    /// </summary>
    private void ReadEntry(int offset)
    {
      int tag18Value = 0;
      int tag14Value = 0;
      int dataOffset = 0;
      bool isIndirect = false;
      byte[] header;
      this.ReadBytesAt(offset, out header, 12);
      if (this.ReadInt32(header, 0) != offset)
        throw new IndexOutOfRangeException(string.Format(ResourceStrings.GetString(1), this.ReadInt32(header, 0), offset));
      int position = offset + 12;
      // The property count is bits 16 to 23 of the int at offset 8.
      int propertyCount = this.ReadInt32(header, 8) >> 16 & byte.MaxValue;
      if (propertyCount > 0)
      {
        for (int index = 0; index < propertyCount; ++index)
        {
          byte[] property;
          this.ReadBytesAt(position, out property, 4);
          switch (property[0])
          {
            // Tag 4 gives an offset, counted from the end of the property list, where a 4-byte
            // absolute pointer is stored. Tag 132 gives the absolute offset directly. A later tag
            // overwrites the offset set by an earlier one.
            case 4:
              dataOffset = this.ReadInt24(property, 1);
              isIndirect = true;
              break;
            case 14:
              tag14Value = this.ReadInt24(property, 1);
              break;
            case 18:
              tag18Value = this.ReadInt24(property, 1);
              break;
            case 132:
              dataOffset = this.ReadInt24(property, 1);
              break;
          }
          position += 4;
        }
      }
      if (dataOffset == 0)
        return;
      if (isIndirect)
      {
        byte[] pointer;
        // Example: an entry at 2000 with three properties ends its list at 2024, so a tag-4 value
        // of 16 reads the pointer at 2040.
        this.ReadBytesAt(position + dataOffset, out pointer, 4);
        dataOffset = this.ReadInt32(pointer, 0);
      }
      this.ReadSegments(dataOffset);
    }

    /// <summary>
    /// Joins the block's pieces in order and decodes them with Encoding.Default, so the resulting
    /// text depends on the platform's default encoding. An out-of-range index returns an empty
    /// string.
    /// </summary>
    internal string ReadBlock(int blockIndex)
    {
      string text = string.Empty;
      if (blockIndex >= 0 && blockIndex < this.blocks.Count)
      {
        MemoryStream memoryStream = new MemoryStream();
        try
        {
          for (int index = 0; index < this.blocks[blockIndex].segments.Count; ++index)
          {
            this.fileStream.Seek(this.blocks[blockIndex].segments[index].Key, SeekOrigin.Begin);
            byte[] buffer = this.reader.ReadBytes(this.blocks[blockIndex].segments[index].Value);
            memoryStream.Write(buffer, 0, buffer.Length);
          }
          memoryStream.Position = 0L;
          byte[] content = new byte[memoryStream.Length];
          memoryStream.Read(content, 0, content.Length);
          memoryStream.Close();
          text = Encoding.Default.GetString(content);
        }
        finally
        {
          if (memoryStream != null)
            memoryStream.Dispose();
        }
      }
      return text;
    }

    /// <summary>
    /// Writes the block's raw piece bytes to path, replacing any existing file. An out-of-range
    /// index does nothing.
    /// </summary>
    internal void ExportBlock(int blockIndex, string path)
    {
      if (blockIndex < 0 || blockIndex >= this.blocks.Count)
        return;
      if (File.Exists(path))
        File.Delete(path);
      FileStream outputStream = File.Create(path);
      try
      {
        for (int index = 0; index < this.blocks[blockIndex].segments.Count; ++index)
        {
          this.fileStream.Seek(this.blocks[blockIndex].segments[index].Key, SeekOrigin.Begin);
          byte[] buffer = this.reader.ReadBytes(this.blocks[blockIndex].segments[index].Value);
          outputStream.Write(buffer, 0, buffer.Length);
        }
      }
      finally
      {
        if (outputStream != null)
          outputStream.Dispose();
      }
    }

    /// <summary>
    /// Follows a chain of 16-byte segment headers, each with its length at offset 8 and the next
    /// segment's offset at 12, with data after the header. Each data run is recorded in pieces of
    /// at most 4096 bytes.
    /// </summary>
    private void ReadSegments(int offset)
    {
      BlockSegments blockSegments = new BlockSegments();
      int startOffset = offset;
      int lastOffset = 0;
      HashSet<int> visitedSegments = new HashSet<int>();
      do
      {
        // A chain that loops back throws here, and the catch in ReadIndexNode then drops this
        // entry.
        if (!visitedSegments.Add(offset))
          throw new ArgumentException();
        byte[] header;
        this.ReadBytesAt(offset, out header, 16);
        int position = offset + 16;
        int remaining = this.ReadInt32(header, 8);
        // This loop runs at least once, so a zero length records one empty piece. Example: a
        // segment at 1000 with length 5000 gives pieces (1016, 4096) and (5112, 904).
        do
        {
          int length = Math.Min(remaining, 4096);
          byte[] data;
          // The bytes are read only to prove they exist, since ReadBytesAt throws if the file ends
          // early; only the position and length are kept.
          this.ReadBytesAt(position, out data, length);
          blockSegments.segments.Add(new KeyValuePair<int, int>(position, data.Length));
          position += length;
          remaining -= length;
        }
        while (remaining > 0);
        int next = this.ReadInt32(header, 12);
        if (next > lastOffset || next == 0)
          lastOffset = position;
        offset = next;
      }
      while (offset != 0);
      // The block is kept only if the recorded end position lies past the first header's offset.
      // In the example above, the end at 6016 is past the start at 1000.
      if (lastOffset <= startOffset)
        return;
      this.blocks.Add(blockSegments);
    }

    /// <summary>
    /// Seeks to an absolute offset and requires exactly count bytes; a failed seek or a short read
    /// throws ArgumentException.
    /// </summary>
    private void ReadBytesAt(int offset, out byte[] buffer, int count)
    {
      if ((int) this.reader.BaseStream.Seek(offset, SeekOrigin.Begin) != offset || (buffer = this.reader.ReadBytes(count)).Length != count)
        throw new ArgumentException();
    }

    /// <summary>
    /// Little-endian 24-bit value: the bytes 0x10, 0x02, 0x00 give 0x0210, which is 528.
    /// </summary>
    private int ReadInt24(byte[] buffer, int offset)
    {
      return (buffer[offset + 2] << 16) + (buffer[offset + 1] << 8) + buffer[offset];
    }

    /// <summary>
    /// BitConverter uses the machine's byte order.
    /// </summary>
    private int ReadInt32(byte[] buffer, int offset)
    {
      return BitConverter.ToInt32(buffer, offset);
    }

    /// <summary>
    /// Closes the reader and the stream without clearing the fields or the block list.
    /// </summary>
    private void CloseFile()
    {
      if (this.reader != null)
        this.reader.Close();
      if (this.fileStream == null)
        return;
      this.fileStream.Close();
    }

    void IDisposable.Dispose()
    {
      this.CloseFile();
    }
  }
}
