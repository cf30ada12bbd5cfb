/*
 * Declares Android's Bluetooth scan and connect permissions as runtime permissions, so that a
 * single permission check or request covers both of them.
 */
using System.Collections.Generic;
using System.Linq;
using Xamarin.Essentials;

namespace ElroRia
{
    class BluetoothPermissions : Permissions.BasePlatformPermission
    {
        public override (string androidPermission, bool isRuntime)[] RequiredPermissions => new List<(string androidPermission, bool isRuntime)>
        {
            new (Android.Manifest.Permission.BluetoothScan, true ),
            new (Android.Manifest.Permission.BluetoothConnect, true)
        }.ToArray();
    }
}
