using System.IO;
using System.Text;

namespace ElneLin.Common
{
    /// <summary>
    /// Read and write a string over a stream, i.e. NamedPipeStream.
    /// </summary>
    public class StreamString
    {
        private readonly Stream ioStream;
        private readonly UnicodeEncoding streamEncoding;
        private readonly int myStringLengthBytes;
        private readonly int myStringMaxLength;

        /// <summary>
        /// This sets the width of the length prefix: one, two or three bytes. The prefix counts
        /// bytes, not characters.
        /// </summary>
        public enum StreamStringMaxLengths : int
        {
            Bits8,
            Bits16,
            Bits24
        }

        public StreamString(Stream ioStream, StreamStringMaxLengths stringLengthBytes = StreamStringMaxLengths.Bits16)
        {
            this.ioStream = ioStream;
            streamEncoding = new UnicodeEncoding();

            //Decide how many bytes to use to send strings
            switch(stringLengthBytes)
            {
                case StreamStringMaxLengths.Bits8:
                    myStringLengthBytes = 1;
                    myStringMaxLength = 255;
                    break;
                case StreamStringMaxLengths.Bits16:
                    myStringLengthBytes = 2;
                    myStringMaxLength = 65535;
                    break;
                case StreamStringMaxLengths.Bits24:
                    myStringLengthBytes = 3;
                    myStringMaxLength = 16777215;
                    break;
                default:
                    throw new System.ArgumentException("Unhandled input value.", nameof(stringLengthBytes));
            }

        }

        /// <summary>
        /// This is a byte count, so it is about half as many UTF-16 characters.
        /// </summary>
        public int MaxLength => myStringMaxLength;

        public string ReadString()
        {
            //Get the length prefix bytes to determine string length
            int stringLength = 0;
            // The prefix is big-endian, most significant byte first. For example, prefix bytes
            // 0x01 0x2C give 256 + 44 = 300 bytes.
            for (int bytePosition = myStringLengthBytes - 1; bytePosition >= 0; bytePosition--)
            {
                //shifting each byte as it was received is much less complex than keeping track of ONLY the least significant byte each time and subsequent position shifts
                //thanks C, parsing raw bytes is always fun
                int lengthByte = ioStream.ReadByte();
                // A negative ReadByte result means the stream ended inside the prefix.
                stringLength |= (lengthByte >= 0 ? lengthByte : throw new EndOfStreamException()) << (8 * bytePosition);
            }

            //Read string using the received length, over as many reads as the stream needs
            byte[] inBuffer = new byte[stringLength];
            // This throws EndOfStreamException if the stream ends before stringLength bytes
            // arrive.
            ioStream.ReadExactly(inBuffer, 0, stringLength);
            return streamEncoding.GetString(inBuffer);

        }

        /// <summary>
        /// Strings longer than MaxLength, rounded down to even, are cut; with Bits8 at most 254
        /// bytes, or 127 UTF-16 units, are sent. The result includes the prefix bytes.
        /// </summary>
        public int WriteString(string outString)
        {
            // GetBytes gives little-endian UTF-16 with no byte order mark, two bytes per code
            // unit.
            byte[] outBuffer = streamEncoding.GetBytes(outString);
            //An even count keeps the last UTF-16 character whole when the string is cut to the maximum
            int sendablePrefixLength = Functions.MinOf(outBuffer.Length, myStringMaxLength & ~1);
            //Send length as the configured number of prefix bytes
            for (int bytePosition = myStringLengthBytes - 1; bytePosition >= 0; bytePosition--)
            {
                // The prefix is written big-endian so that ReadString rebuilds the same length.
                ioStream.WriteByte((byte)((sendablePrefixLength >> (8 * bytePosition)) & 0xFF));
            }

            //Send actual outString
            ioStream.Write(outBuffer, 0, sendablePrefixLength);
            ioStream.Flush();

            //Return total bytes sent to server, string + length prefix
            return sendablePrefixLength + myStringLengthBytes;
        }

    }
}
