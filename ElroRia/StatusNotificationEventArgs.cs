using System;

namespace ElroRia
{
    /// <summary>
    /// Carries a status notification; on a connect also the firmware version and the device's
    /// Bluetooth name.
    /// </summary>
    public class StatusNotificationEventArgs : EventArgs
    {
        public DevComPassthroughStatusNotification PassthroughNotification { get; set; }
        public VersionInformation FirmwareVersion { get; set; }
        public string DeviceName { get; set; }
    }
}
