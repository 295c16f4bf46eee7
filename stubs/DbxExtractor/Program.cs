// Stand-in for the external extractor (DbxExt.exe) that ReadFolderStructure starts when a DBX file's
// index can't be read: "-x <dbx file> -o <folder>" writes each message of the file as <n>.eml into the
// folder, found without the index by following the chained data blocks (16-byte header: self offset,
// block size, data length, next block offset; then the data).
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;

class Program
{
    static int Main(string[] args)
    {
        string source = null;
        string folder = null;
        for (int index = 0; index + 1 < args.Length; index += 2)
        {
            string value = Path.DirectorySeparatorChar == '/' ? args[index + 1].Replace('\\', '/') : args[index + 1];
            if (args[index] == "-x")
                source = value;
            else if (args[index] == "-o")
                folder = value;
        }
        if (source == null || folder == null || !File.Exists(source))
            return 1;
        Directory.CreateDirectory(folder);

        byte[] data = File.ReadAllBytes(source);
        Dictionary<int, int[]> blocks = new Dictionary<int, int[]>();
        for (int position = 1; position + 16 <= data.Length; position++)
        {
            if (BitConverter.ToInt32(data, position) != position)
                continue;
            int size = BitConverter.ToInt32(data, position + 4);
            int length = BitConverter.ToInt32(data, position + 8);
            if (length > 0 && length <= size && position + 16 + length <= data.Length)
                blocks[position] = new[] { length, BitConverter.ToInt32(data, position + 12) };
        }
        HashSet<int> continued = new HashSet<int>(blocks.Values.Select(block => block[1]).Where(blocks.ContainsKey));
        int count = 0;
        foreach (int start in blocks.Keys.Where(offset => !continued.Contains(offset)).OrderBy(offset => offset))
        {
            HashSet<int> visited = new HashSet<int>();
            using (FileStream output = File.Create(Path.Combine(folder, (++count).ToString() + ".eml")))
            {
                for (int offset = start; blocks.ContainsKey(offset) && visited.Add(offset); offset = blocks[offset][1])
                    output.Write(data, offset + 16, blocks[offset][0]);
            }
        }
        return 0;
    }
}
