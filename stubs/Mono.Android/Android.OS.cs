// Stand-in for Mono.Android (the Android OS as the app sees it): the main thread, one thread that
// runs a queue of work (Looper) that Handlers post to. An exception that escapes a piece of work
// ends the app as on Android: it is printed and the activities finish; the process goes on.
using System;
using System.Collections.Generic;
using System.Threading;

namespace Android.OS
{
    public sealed class Looper
    {
        private readonly List<(long due, long order, Action work)> queue = new List<(long due, long order, Action work)>();
        private readonly Thread thread;
        private long posted;

        public static Looper MainLooper { get; } = new Looper();

        private Looper()
        {
            thread = new Thread(Loop) { IsBackground = true, Name = "main" };
            thread.Start();
        }

        /// <summary>
        /// Only the main looper exists here, so every other thread gets null; this stub has no way
        /// for a thread to prepare its own looper as Android allows.
        /// </summary>
        public static Looper MyLooper() => MainLooper.IsCurrentThread ? MainLooper : null;

        public bool IsCurrentThread => Thread.CurrentThread == thread;

        internal void Post(Action work, long delayMillis)
        {
            lock (queue)
            {
                queue.Add((Environment.TickCount64 + Math.Max(0, delayMillis), posted++, work));
                Monitor.Pulse(queue);
            }
        }

        private void Loop()
        {
            SynchronizationContext.SetSynchronizationContext(new MainThreadContext(this));
            while (true)
            {
                Action work;
                lock (queue)
                {
                    while (true)
                    {
                        int next = -1;
                        for (int i = 0; i < queue.Count; i++)
                        {
                            if (next < 0 || queue[i].due < queue[next].due
                                || (queue[i].due == queue[next].due && queue[i].order < queue[next].order))
                                next = i;
                        }
                        long wait = next < 0 ? Timeout.Infinite : queue[next].due - Environment.TickCount64;
                        if (next >= 0 && wait <= 0)
                        {
                            work = queue[next].work;
                            queue.RemoveAt(next);
                            break;
                        }
                        Monitor.Wait(queue, (int)Math.Min(wait, int.MaxValue));
                    }
                }
                try
                {
                    work();
                }
                catch (Exception e)
                {
                    Android.StandIn.Phone.Crash(e);
                }
            }
        }

        private class MainThreadContext : SynchronizationContext
        {
            private readonly Looper looper;

            public MainThreadContext(Looper looper) => this.looper = looper;

            public override void Post(SendOrPostCallback d, object state) => looper.Post(() => d(state), 0);

            public override void Send(SendOrPostCallback d, object state)
            {
                if (looper.IsCurrentThread)
                    d(state);
                else
                    Android.StandIn.Phone.Run(() => d(state));
            }

            public override SynchronizationContext CreateCopy() => this;
        }
    }

    public class Handler : Java.Lang.Object
    {
        private readonly Looper looper;

        public Handler(Looper looper) => this.looper = looper;

        public bool Post(Action action) => PostDelayed(action, 0);

        public bool PostDelayed(Action action, long delayMillis)
        {
            looper.Post(action, delayMillis);
            return true;
        }
    }

    /// <summary>
    /// Holds no values, unlike Android's Bundle, which maps keys to values.
    /// </summary>
    public class Bundle : Java.Lang.Object
    {
    }
}
