// Stand-in for Xamarin.Essentials (its served build has no Android part): the app runs as on
// Android.
namespace Xamarin.Essentials
{
    public readonly struct DevicePlatform
    {
        private readonly string name;

        private DevicePlatform(string name) => this.name = name;

        public static DevicePlatform Android { get; } = new DevicePlatform("Android");

        public static DevicePlatform iOS { get; } = new DevicePlatform("iOS");

        public static bool operator ==(DevicePlatform left, DevicePlatform right) => left.name == right.name;

        public static bool operator !=(DevicePlatform left, DevicePlatform right) => left.name != right.name;

        public override bool Equals(object obj) => obj is DevicePlatform other && other.name == name;

        public override int GetHashCode() => name?.GetHashCode() ?? 0;

        public override string ToString() => name;
    }

    public static class DeviceInfo
    {
        /// <summary>
        /// This stub always gives Android, while Xamarin.Essentials reports the platform the app
        /// actually runs on.
        /// </summary>
        public static DevicePlatform Platform => DevicePlatform.Android;
    }
}
