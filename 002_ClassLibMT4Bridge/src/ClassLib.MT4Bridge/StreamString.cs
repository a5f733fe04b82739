using System;
using System.IO;
using System.Text;

namespace ClassLib.MT4Bridge
{
    /// <summary>
    /// One frame of the MT4 script pipe: 2-byte big-endian byte count, then the UTF-16LE text.
    /// </summary>
    internal class StreamString
    {
        private Stream ioStream;
        private UnicodeEncoding streamEncoding;

        public StreamString(Stream ioStream)
        {
            this.ioStream = ioStream;
            // Little-endian with no byte-order mark, so a frame carries only the text bytes.
            streamEncoding = new UnicodeEncoding(false, false);
        }

        public string ReadString()
        {
            int high = ioStream.ReadByte();
            int low = ioStream.ReadByte();
            if (high < 0 || low < 0)
                throw new EndOfStreamException();

            // The length counts bytes, not characters. For example, length bytes 0x01 0x2C give
            // 300 bytes, which is 150 UTF-16 characters. ReadExactly throws if the stream ends
            // early.
            var inBuffer = new byte[high * 256 + low];
            ioStream.ReadExactly(inBuffer, 0, inBuffer.Length);
            return streamEncoding.GetString(inBuffer);
        }

        public int WriteString(string outString)
        {
            byte[] outBuffer = streamEncoding.GetBytes(outString);
            int len = outBuffer.Length;
            // UTF-16 byte counts are even, so the largest frame is 65534 bytes, or 32767
            // characters.
            if (len > UInt16.MaxValue)
                throw new ArgumentOutOfRangeException("outString", "A frame holds at most 65535 bytes.");

            ioStream.WriteByte((byte)(len / 256));
            ioStream.WriteByte((byte)(len & 255));
            ioStream.Write(outBuffer, 0, len);
            ioStream.Flush();
            // Includes the two length bytes.
            return len + 2;
        }
    }
}
