// Stand-in for Mono.Android (the Android OS as the app sees it): contexts, intents and broadcast
// receivers. Receivers registered on any context hear every broadcast the stand-in OS sends. A
// context that is not the application reaches the app's package, folders and assets through it.
using System;
using System.Collections.Generic;
using System.Linq;
using Android.Content.Res;

namespace Android.Content
{
    public partial class Context : Java.Lang.Object
    {
        public virtual Context ApplicationContext => Android.App.Application.Context;

        public virtual string PackageName => ApplicationContext.PackageName;

        public virtual AssetManager Assets => ApplicationContext.Assets;

        /// <summary>The app's folder on external storage; it always exists.</summary>
        public virtual Java.IO.File GetExternalFilesDir(string type) => ApplicationContext.GetExternalFilesDir(type);

        /// <summary>Every activity started belongs to another app (a viewer, a browser): it is printed.</summary>
        public virtual void StartActivity(Intent intent) => Android.StandIn.Phone.Print("[intent] " + intent);

        private static readonly List<(BroadcastReceiver receiver, IntentFilter filter)> Receivers =
            new List<(BroadcastReceiver receiver, IntentFilter filter)>();

        /// <summary>
        /// Returns null whatever the filter, whereas Android returns the newest sticky broadcast
        /// that matches it, if there is one.
        /// </summary>
        public virtual Intent RegisterReceiver(BroadcastReceiver receiver, IntentFilter filter)
        {
            lock (Receivers)
                Receivers.Add((receiver, filter));
            return null;
        }

        /// <summary>
        /// A receiver that was never registered is ignored here, whereas Android throws
        /// IllegalArgumentException.
        /// </summary>
        public virtual void UnregisterReceiver(BroadcastReceiver receiver)
        {
            lock (Receivers)
                Receivers.RemoveAll(r => r.receiver == receiver);
        }

        /// <summary>Delivers the intent to each registered receiver whose filter has its action.</summary>
        public virtual void SendBroadcast(Intent intent)
        {
            List<BroadcastReceiver> targets;
            // Only the action is matched here; Android's filters also test categories, data and
            // type.
            lock (Receivers)
                targets = Receivers.Where(r => r.filter.Actions.Contains(intent.Action)).Select(r => r.receiver).ToList();
            // Receivers run here on the sender's thread before SendBroadcast returns; Android
            // delivers them later on the main thread.
            foreach (var receiver in targets)
                receiver.OnReceive(this, intent);
        }
    }

    public partial class Intent : Java.Lang.Object
    {
        private readonly Dictionary<string, Java.Lang.Object> extras = new Dictionary<string, Java.Lang.Object>();

        public Intent()
        {
        }

        public Intent(string action)
        {
            Action = action;
        }

        public Intent(string action, Android.Net.Uri uri)
        {
            Action = action;
            Data = uri;
        }

        public const string ActionView = "android.intent.action.VIEW";

        public const string ActionChooser = "android.intent.action.CHOOSER";

        public string Action { get; set; }

        public Android.Net.Uri Data { get; private set; }

        public string Type { get; private set; }

        public ActivityFlags Flags { get; private set; }

        private Intent target;

        private string title;

        public Intent SetFlags(ActivityFlags flags)
        {
            Flags = flags;
            return this;
        }

        public Intent AddFlags(ActivityFlags flags)
        {
            Flags |= flags;
            return this;
        }

        public Intent SetDataAndType(Android.Net.Uri data, string type)
        {
            Data = data;
            Type = type;
            return this;
        }

        public static Intent CreateChooser(Intent target, string title) =>
            new Intent(ActionChooser) { target = target, title = title };

        /// <summary>
        /// This text differs from Android's Intent.toString, which wraps the fields as Intent {
        /// act=... }.
        /// </summary>
        public override string ToString() => target != null
            ? $"{Action} \"{title}\" for {target}"
            : Action + (Type != null ? " type=" + Type : "") + (Data != null ? " data=" + Data : "");

        public Intent PutExtra(string name, Java.Lang.Object value)
        {
            extras[name] = value;
            return this;
        }

        public Java.Lang.Object GetParcelableExtra(string name) => extras.TryGetValue(name, out var value) ? value : null;
    }

    [Flags]
    public enum ActivityFlags
    {
        GrantReadUriPermission = 0x1,
        NoHistory = 0x40000000,
        NewTask = 0x10000000
    }

    public class ActivityNotFoundException : Exception
    {
    }

    public class IntentFilter : Java.Lang.Object
    {
        public IntentFilter(string action)
        {
            Actions.Add(action);
        }

        internal List<string> Actions { get; } = new List<string>();
    }

    public abstract class BroadcastReceiver : Java.Lang.Object
    {
        public abstract void OnReceive(Context context, Intent intent);
    }
}

namespace Android.App
{
    public partial class Application : Android.Content.Context
    {
        /// <summary>The process's context. The stand-in's starter sets it.</summary>
        public static Android.Content.Context Context { get; set; }
    }

    public partial class Activity : Android.Content.Context
    {
    }
}
