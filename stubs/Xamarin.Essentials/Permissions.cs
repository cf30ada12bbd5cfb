// Stand-in for Xamarin.Essentials (its served build has no Android part): runtime permissions,
// which the stand-in Android grants.
using System.Threading.Tasks;

namespace Xamarin.Essentials
{
    public enum PermissionStatus
    {
        Unknown,
        Denied,
        Disabled,
        Granted,
        Restricted
    }

    public static class Permissions
    {
        public abstract class BasePermission
        {
            public abstract Task<PermissionStatus> CheckStatusAsync();

            public abstract Task<PermissionStatus> RequestAsync();

            public abstract bool ShouldShowRationale();
        }

        public class BasePlatformPermission : BasePermission
        {
            public virtual (string androidPermission, bool isRuntime)[] RequiredPermissions =>
                new (string androidPermission, bool isRuntime)[0];

            /// <summary>
            /// Check and request always give Granted in this stub, with no dialog, while
            /// Xamarin.Essentials asks the Android system for the real state.
            /// </summary>
            public override Task<PermissionStatus> CheckStatusAsync() => Task.FromResult(PermissionStatus.Granted);

            public override Task<PermissionStatus> RequestAsync() => Task.FromResult(PermissionStatus.Granted);

            public override bool ShouldShowRationale() => false;
        }

        public class StorageWrite : BasePlatformPermission
        {
        }

        public class LocationWhenInUse : BasePlatformPermission
        {
        }
    }
}
