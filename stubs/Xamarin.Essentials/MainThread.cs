// Stand-in for Xamarin.Essentials (its served build has no Android part): the main thread is the
// one Xamarin.Forms' platform runs.
using System;

namespace Xamarin.Essentials
{
    public static class MainThread
    {
        public static void BeginInvokeOnMainThread(Action action) => Xamarin.Forms.Device.BeginInvokeOnMainThread(action);
    }
}
