// Stand-in for Mono.Android (the Android OS as the app sees it): the OS version, Android 12.
namespace Android.OS
{
    public enum BuildVersionCodes
    {
        Lollipop = 21,
        P = 28,
        S = 31
    }

    public static class Build
    {
        public static class VERSION
        {
            public static BuildVersionCodes SdkInt => BuildVersionCodes.S;
        }
    }
}
