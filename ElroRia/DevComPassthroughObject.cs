namespace ElroRia
{
    /// <summary>
    /// What every notification and message from the communication manager carries: the key of the
    /// connection it came from and the device's serial.
    /// </summary>
    public class DevComPassthroughObject
    {
        public int DeviceKey { get; set; }
        public string DeviceSerial { get; set; }
    }
}
