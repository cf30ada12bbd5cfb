// Stand-in for Xamarin.Essentials (its served build has no Android part): opening an address in
// another app.
using System;
using System.Threading.Tasks;

namespace Xamarin.Essentials
{
    public static class Launcher
    {
        public static Task OpenAsync(string uri)
        {
            Console.WriteLine("[Launcher] open " + uri);
            return Task.CompletedTask;
        }
    }
}
