// Stand-in for Mono.Android (the Android OS as the app sees it): the Android version the stand-in
// phone runs (Android 12, API 31).
namespace Android.OS
{
    public class Build
    {
        public class VERSION
        {
            public static BuildVersionCodes SdkInt => BuildVersionCodes.S;
        }
    }

    public enum BuildVersionCodes
    {
        Lollipop = 21,
        P = 28,
        S = 31
    }
}
