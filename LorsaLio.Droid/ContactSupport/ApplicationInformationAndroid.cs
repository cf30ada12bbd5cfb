using LorsaLio.ContactSupport;

namespace LorsaLio.Droid.ContactSupport
{
    /// <summary>
    /// Reads the name and version from the values the app sets in ApplicationSpecific at start.
    /// </summary>
    public class ApplicationInformationAndroid : IApplicationInformation
    {
        public string ProductName => ApplicationSpecific.AppName;

        public string ProductVersion => ApplicationSpecific.ExecutingAssembly.GetName().Version.ToString();

        public string PlatformTag => "Android";
    }
}
