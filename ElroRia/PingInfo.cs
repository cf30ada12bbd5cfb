/*
 * Immutable pair of the message id sent as a keep-alive ping and the seconds between pings.
 */
namespace ElroRia
{
    public class PingInfo
    {
        public PingInfo(byte pingMessageId, int pingIntervalSeconds)
        {
            PingMessageId = pingMessageId;
            PingIntervalSeconds = pingIntervalSeconds;
        }

        public byte PingMessageId { get; }
        public int PingIntervalSeconds { get; }
    }
}
