// Wire framing, the same in both directions between the app and a device:
//   frame    = 0x02 (start), message id (1 byte), payload length (2 bytes, high byte first),
//              payload (binary, any byte value, 0x0D included), checksum (1 byte)
//   checksum = low byte of the sum of the id, both length bytes and every payload byte
// Only the length ends a frame. Between frames a single byte 0x15 (NAK) tells the sender that its
// last frame arrived damaged: a receiver answers a frame whose checksum fails with one NAK and
// drops the frame. Other bytes between frames (an ACK 0x06, line noise) are skipped.
using System;
using System.Collections.Generic;

namespace ElroRia
{
    /// <summary>
    /// Builds frames to send, and reassembles received bytes, however they were split over reads,
    /// into messages and NAKs.
    /// </summary>
    public class DevComFraming
    {
        public const byte StartByte = 0x02;
        public const byte NakByte = 0x15;

        private readonly List<byte> frame = new List<byte>();

        public event EventHandler<DevComDataMessage> MessageReceived;
        public event EventHandler NegativeAckReceived;
        public event EventHandler DamagedFrameReceived;

        public static byte[] CreateFrame(int messageId, byte[] payload)
        {
            payload = payload ?? new byte[0];
            var bytes = new byte[payload.Length + 5];
            bytes[0] = StartByte;
            bytes[1] = (byte)messageId;
            bytes[2] = (byte)(payload.Length >> 8);
            bytes[3] = (byte)payload.Length;
            Array.Copy(payload, 0, bytes, 4, payload.Length);
            bytes[bytes.Length - 1] = Checksum(bytes);
            return bytes;
        }

        /// <summary>
        /// Forgets a partly received frame, e.g. when a new link starts.
        /// </summary>
        public void Reset()
        {
            frame.Clear();
        }

        /// <summary>
        /// Takes the received bytes one at a time, in the order they arrived.
        /// </summary>
        public void AddByte(byte b)
        {
            if (frame.Count == 0)
            {
                if (b == NakByte)
                {
                    NegativeAckReceived?.Invoke(this, EventArgs.Empty);
                }
                else if (b == StartByte)
                {
                    frame.Add(b);
                }
                return;
            }

            frame.Add(b);
            if (frame.Count < 4 || frame.Count < 5 + ((frame[2] << 8) | frame[3]))
            {
                return;
            }

            var bytes = frame.ToArray();
            frame.Clear();
            if (bytes[bytes.Length - 1] != Checksum(bytes))
            {
                DamagedFrameReceived?.Invoke(this, EventArgs.Empty);
                return;
            }
            var payload = new byte[bytes.Length - 5];
            Array.Copy(bytes, 4, payload, 0, payload.Length);
            MessageReceived?.Invoke(this, new DevComDataMessage(bytes[1], payload));
        }

        /// <summary>
        /// Sums every byte between the start byte and the checksum byte of a whole frame.
        /// </summary>
        private static byte Checksum(byte[] wholeFrame)
        {
            int sum = 0;
            for (int i = 1; i < wholeFrame.Length - 1; i++)
            {
                sum += wholeFrame[i];
            }
            return (byte)sum;
        }
    }
}
