// Stand-in for Xamarin.Forms.Platform.Android (the Android platform of Xamarin.Forms): Forms.Init
// gives Xamarin.Forms the stand-in Android main thread (BeginInvokeOnMainThread, StartTimer, the
// animation ticker), system resources, and the renderers the app exports.
using System;
using System.IO;
using System.Net.Http;
using System.Reflection;
using System.Security.Cryptography;
using System.Text;
using System.Threading;
using System.Threading.Tasks;
using Android.Content;
using Android.OS;
using Xamarin.Forms.Internals;

namespace Xamarin.Forms
{
    public static class Forms
    {
        public static void Init(Context activity, Bundle bundle)
        {
            Device.PlatformServices = new AndroidPlatformServices(activity);
            // This stub always gives the phone idiom, while Xamarin.Forms on Android picks phone
            // or tablet from the device.
            Device.SetIdiom(TargetIdiom.Phone);
            DependencyService.Register<ISystemResourcesProvider, SystemResourcesProvider>();
            // Only exported renderers are registered in this stub; Xamarin.Forms on Android also
            // registers its other export attributes, such as those for cells and image source
            // handlers.
            Registrar.RegisterAll(new[] { typeof(ExportRendererAttribute) });
        }

        private class AndroidPlatformServices : IPlatformServices
        {
            private readonly Handler handler = new Handler(Looper.MainLooper);
            private readonly Context context;

            public AndroidPlatformServices(Context context) => this.context = context;

            public bool IsInvokeRequired => !Looper.MainLooper.IsCurrentThread;

            public string RuntimePlatform => Device.Android;

            /// <summary>
            /// This stub always gives Light, while Xamarin.Forms on Android follows the system's
            /// night mode.
            /// </summary>
            public OSAppTheme RequestedTheme => OSAppTheme.Light;

            public void BeginInvokeOnMainThread(Action action) => handler.Post(action);

            public Ticker CreateTicker() => new AndroidTicker(handler);

            public Assembly[] GetAssemblies() => AppDomain.CurrentDomain.GetAssemblies();

            public string GetHash(string input) => GetMD5Hash(input);

            public string GetMD5Hash(string input) => Convert.ToHexString(MD5.HashData(Encoding.UTF8.GetBytes(input))).ToLowerInvariant();

            public Color GetNamedColor(string name) => Color.Default;

            /// <summary>Font sizes in dp for the named sizes.</summary>
            public double GetNamedSize(NamedSize size, Type targetElementType, bool useOldSizes)
            {
                switch (size)
                {
                    case NamedSize.Micro: return 10;
                    case NamedSize.Small: return 14;
                    case NamedSize.Medium: return 17;
                    case NamedSize.Large: return 22;
                    case NamedSize.Body: return 16;
                    case NamedSize.Caption: return 12;
                    case NamedSize.Header: return 96;
                    case NamedSize.Title: return 24;
                    case NamedSize.Subtitle: return 16;
                    default: return 14;
                }
            }

            /// <summary>Nothing is laid out on the stand-in screen, so native views take no room.</summary>
            public SizeRequest GetNativeSize(VisualElement view, double widthConstraint, double heightConstraint) => new SizeRequest(Size.Zero);

            public Task<Stream> GetStreamAsync(Uri uri, CancellationToken cancellationToken) => new HttpClient().GetStreamAsync(uri, cancellationToken);

            /// <summary>
            /// This stub throws for every call, while Xamarin.Forms on Android hands out the app's
            /// isolated storage.
            /// </summary>
            public IIsolatedStorageFile GetUserStoreForApplication() => throw new NotSupportedException();

            public void OpenUriAction(Uri uri) =>
                context.StartActivity(new Intent(Intent.ActionView, global::Android.Net.Uri.Parse(uri.ToString())).SetFlags(ActivityFlags.NewTask));

            public void QuitApplication() => (context as global::Android.App.Activity)?.Finish();

            /// <summary>The callback runs on the main thread after each interval for as long as it returns true.</summary>
            public void StartTimer(TimeSpan interval, Func<bool> callback)
            {
                long delay = (long)interval.TotalMilliseconds;
                void Tick()
                {
                    if (callback())
                        handler.PostDelayed(Tick, delay);
                }
                handler.PostDelayed(Tick, delay);
            }
        }

        /// <summary>Sends the animation signals on the main thread about every 16 ms while enabled.</summary>
        private class AndroidTicker : Ticker
        {
            private readonly Handler handler;
            private int generation;

            public AndroidTicker(Handler handler) => this.handler = handler;

            protected override void EnableTimer()
            {
                int current = ++generation;
                void Tick()
                {
                    if (current != generation)
                        return;
                    SendSignals();
                    handler.PostDelayed(Tick, 16);
                }
                handler.PostDelayed(Tick, 16);
            }

            protected override void DisableTimer() => generation++;
        }

        private class SystemResourcesProvider : ISystemResourcesProvider
        {
            public IResourceDictionary GetSystemResources() => new ResourceDictionary();
        }
    }

    [AttributeUsage(AttributeTargets.Assembly, AllowMultiple = true)]
    public sealed class ExportRendererAttribute : HandlerAttribute
    {
        public ExportRendererAttribute(Type handler, Type target) : base(handler, target)
        {
        }
    }
}
