namespace ElroRia
{
    /// <summary>
    /// One message of the wire framing: its id and its payload, which is empty rather than null
    /// when the message has none.
    /// </summary>
    public class DevComDataMessage
    {
        public DevComDataMessage(int messageType, byte[] payload)
        {
            MessageType = messageType;
            Payload = payload ?? new byte[0];
        }

        public int MessageType { get; }
        public byte[] Payload { get; }
    }
}
