namespace LorsaLio.ContactSupport
{
    /// <summary>
    /// Provides information about your current Application
    /// Platform.
    /// </summary>
    public interface IApplicationInformation
    {
        /// <summary>
        /// Product Name of Application
        /// </summary>
        string ProductName { get; }
        /// <summary>
        /// Product Version of Application
        /// </summary>
        string ProductVersion { get; }
        /// <summary>
        /// Platform
        /// </summary>
        string PlatformTag { get; }

    }

    /// <summary>
    /// Checked before online actions such as contacting support.
    /// </summary>
    public interface IVerifyInternetConnection
    {
        bool IsInternetConnected { get; }
    }

}
