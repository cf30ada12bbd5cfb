/*
 * Checks that StreamString reads back strings written with 8-, 16- or 24-bit length sizes. It
 * checks this even when the stream returns only a few bytes per read, and checks that input cut
 * short raises EndOfStreamException rather than returning a partial string.
 */
using System;
using System.IO;
using ElneLin.Common;
using Xunit;

namespace HHDApp.Tests
{
    public class UtilityTests
    {
        /// <summary>A stream that hands over at most a few bytes per read, as a pipe or socket may.</summary>
        private class ChunkedStream : MemoryStream
        {
            public ChunkedStream(byte[] buffer) : base(buffer)
            {
            }

            /// <summary>
            /// Caps every read at 3 bytes, so a reader that assumes one Read fills its buffer gets
            /// a short string or a misread length.
            /// </summary>
            public override int Read(byte[] buffer, int offset, int count) => base.Read(buffer, offset, Math.Min(count, 3));

            public override int Read(Span<byte> buffer) => base.Read(buffer.Slice(0, Math.Min(buffer.Length, 3)));
        }

        private static byte[] Written(StreamString.StreamStringMaxLengths lengthBytes, params string[] strings)
        {
            var stream = new MemoryStream();
            // Each string gets a new StreamString over the same MemoryStream, so each write
            // appends after the one before.
            foreach (var s in strings)
                new StreamString(stream, lengthBytes).WriteString(s);
            return stream.ToArray();
        }

        [Theory]
        [InlineData(StreamString.StreamStringMaxLengths.Bits8)]
        [InlineData(StreamString.StreamStringMaxLengths.Bits16)]
        [InlineData(StreamString.StreamStringMaxLengths.Bits24)]
        public void StreamStringReadsStringsThatArriveInSmallPieces(StreamString.StreamStringMaxLengths lengthBytes)
        {
            // Two strings in a row show the first read takes exactly its own bytes and leaves the
            // next length prefix intact.
            var reader = new StreamString(new ChunkedStream(Written(lengthBytes, "Peak force 12.5 lbf", "Grip, left")), lengthBytes);

            Assert.Equal("Peak force 12.5 lbf", reader.ReadString());
            Assert.Equal("Grip, left", reader.ReadString());
        }

        [Fact]
        public void StreamStringThatEndsEarlyIsTheEndOfTheStream()
        {
            byte[] whole = Written(StreamString.StreamStringMaxLengths.Bits16, "Grip, left");

            Assert.Throws<EndOfStreamException>(() => new StreamString(new MemoryStream()).ReadString());
            // One byte or six bytes both stop before the ten characters of "Grip, left" can be
            // complete.
            Assert.Throws<EndOfStreamException>(() => new StreamString(new MemoryStream(whole, 0, 1)).ReadString());
            Assert.Throws<EndOfStreamException>(() => new StreamString(new MemoryStream(whole, 0, 6)).ReadString());
        }
    }
}
