// Stand-in for Mono.Android (the Android OS as the app sees it): the location service, which is
// on, and the context's system services.
namespace Android.Locations
{
    public class LocationManager : Java.Lang.Object
    {
        public bool IsLocationEnabled => true;
    }
}

namespace Android.Content
{
    public partial class Context
    {
        public const string LocationService = "location";

        public virtual Java.Lang.Object GetSystemService(string name) =>
            name == LocationService ? new Android.Locations.LocationManager() : null;
    }
}
