// Stand-in for Mono.Android (the Android OS as the app sees it): contexts, intents and broadcast
// receivers. Receivers registered on any context hear every broadcast the stand-in OS sends.
using System.Collections.Generic;
using System.Linq;

namespace Android.Content
{
    public partial class Context : Java.Lang.Object
    {
        private static readonly List<(BroadcastReceiver receiver, IntentFilter filter)> Receivers =
            new List<(BroadcastReceiver receiver, IntentFilter filter)>();

        public virtual Intent RegisterReceiver(BroadcastReceiver receiver, IntentFilter filter)
        {
            lock (Receivers)
                Receivers.Add((receiver, filter));
            return null;
        }

        public virtual void UnregisterReceiver(BroadcastReceiver receiver)
        {
            lock (Receivers)
                Receivers.RemoveAll(r => r.receiver == receiver);
        }

        /// <summary>Delivers the intent to each registered receiver whose filter has its action.</summary>
        public virtual void SendBroadcast(Intent intent)
        {
            List<BroadcastReceiver> targets;
            lock (Receivers)
                targets = Receivers.Where(r => r.filter.Actions.Contains(intent.Action)).Select(r => r.receiver).ToList();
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

        public string Action { get; set; }

        public Intent PutExtra(string name, Java.Lang.Object value)
        {
            extras[name] = value;
            return this;
        }

        public Java.Lang.Object GetParcelableExtra(string name) => extras.TryGetValue(name, out var value) ? value : null;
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
