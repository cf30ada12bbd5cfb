// Stand-in for Mono.Android (the Android OS as the app sees it): resource ids. Here every
// assembly's ids are final when built, so there is nothing to update.
namespace Android.Runtime
{
    public static class ResourceIdManager
    {
        public static void UpdateIdValues()
        {
        }
    }
}
