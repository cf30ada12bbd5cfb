namespace ElroRia
{
    /// <summary>
    /// Values the app and the device manager set once and the device classes read: the app's
    /// callbacks, the device manager, and through it the communication manager.
    /// </summary>
    public static class AppSpecific
    {
        public static ICallbackMethods CallBackMethods { get; set; }

        public static DeviceManagerBase DeviceManager { get; set; }

        public static IDevComMobileManager CommunicationManager => DeviceManager?.CommunicationManager;
    }
}
