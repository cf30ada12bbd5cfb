namespace ElroRia
{
    /// <summary>
    /// A message received from the device on the connection with DeviceKey.
    /// </summary>
    public class DevComPassthroughMessage : DevComPassthroughObject
    {
        public DevComDataMessage DataMessage { get; set; }
    }
}
