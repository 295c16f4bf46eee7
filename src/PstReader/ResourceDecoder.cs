using System.IO;

namespace PstReader
{
    internal static class ResourceDecoder
    {
        // Reads an embedded resource whose bytes were XOR-ed with the key.
        internal static byte[] Decode(long key, Stream stream)
        {
            MemoryStream memoryStream = new MemoryStream();
            stream.CopyTo(memoryStream);
            byte[] data = memoryStream.ToArray();
            // Only the key's low byte is used, alike for every byte; empty input gives an empty
            // array.
            for (int index = 0; index < data.Length; index++)
                data[index] ^= (byte)key;
            return data;
        }
    }
}
