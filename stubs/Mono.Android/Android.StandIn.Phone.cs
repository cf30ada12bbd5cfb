// Stand-in for Mono.Android, and not part of Android: the stand-in phone's own controls, for those
// who play the Android system's part (example/, the tests). They start the OS over a data folder on
// this machine, launch an activity, run work on the main thread and wait on it, press the back key,
// and read what the phone printed (toasts, snackbars, started apps, crashes, and what the
// Xamarin.Forms stand-in shows).
using System;
using System.Collections.Generic;
using System.IO;
using System.Threading;
using System.Threading.Tasks;
using Android.App;
using Android.OS;

namespace Android.StandIn
{
    public static class Phone
    {
        private static readonly List<string> log = new List<string>();
        private static readonly List<Exception> crashes = new List<Exception>();
        private static readonly List<Activity> activities = new List<Activity>();
        private static readonly Handler mainThread = new Handler(Looper.MainLooper);

        /// <summary>How long Run waits for its work before it gives up.</summary>
        public static TimeSpan Timeout { get; set; } = TimeSpan.FromSeconds(60);

        /// <summary>
        /// Starts the OS: Application.Context over dataFolder, where dataFolder/files is the app's
        /// own folder (the Personal folder, as on Android) and dataFolder/external its external
        /// files dir; assets are read from assetsFolder.
        /// </summary>
        public static void Start(string packageName, string dataFolder, string assetsFolder)
        {
            string files = Directory.CreateDirectory(Path.Combine(dataFolder, "files")).FullName;
            string external = Directory.CreateDirectory(Path.Combine(dataFolder, "external")).FullName;
            // .NET here takes the Personal folder from XDG_DOCUMENTS_DIR.
            Environment.SetEnvironmentVariable("XDG_DOCUMENTS_DIR", files);
            Application.Context = new Application(packageName, external, assetsFolder);
        }

        /// <summary>Creates the activity on the main thread and takes it through OnCreate, OnStart and OnResume.</summary>
        public static T Launch<T>() where T : Activity, new() => Run(() =>
        {
            var activity = new T();
            lock (activities)
                activities.Add(activity);
            activity.OnCreate(null);
            activity.OnStart();
            activity.OnResume();
            return activity;
        });

        /// <summary>The back key, given to the newest activity that has not finished.</summary>
        public static void PressBack() => Run(() =>
        {
            Activity top;
            lock (activities)
                top = activities.FindLast(a => !a.IsFinishing);
            top?.OnBackPressed();
        });

        public static void Run(Action action) => RunOnMainThread<object>(() =>
        {
            action();
            return Task.FromResult<object>(null);
        }, Timeout);

        public static T Run<T>(Func<T> function) => RunOnMainThread(() => Task.FromResult(function()), Timeout);

        public static void Run(Func<Task> function) => RunOnMainThread<object>(async () =>
        {
            await function();
            return null;
        }, Timeout);

        public static T Run<T>(Func<Task<T>> function) => RunOnMainThread(function, Timeout);

        /// <summary>
        /// Runs the function on the main thread and waits until the task it returns has completed
        /// (its continuations run on the main thread); its exception is thrown here.
        /// </summary>
        private static T RunOnMainThread<T>(Func<Task<T>> function, TimeSpan timeout)
        {
            if (Looper.MainLooper.IsCurrentThread)
                throw new InvalidOperationException("Run waits for the main thread, so it cannot be called on it.");
            var done = new TaskCompletionSource<Task<T>>();
            mainThread.Post(() =>
            {
                Task<T> task;
                try
                {
                    task = function();
                }
                catch (Exception e)
                {
                    task = Task.FromException<T>(e);
                }
                task.ContinueWith(t => done.SetResult(t), TaskContinuationOptions.ExecuteSynchronously);
            });
            if (!done.Task.Wait(timeout))
                throw new TimeoutException("The main thread did not finish the work in " + timeout + ".");
            return done.Task.Result.GetAwaiter().GetResult();
        }

        /// <summary>
        /// Waits while the main thread runs until the condition (checked on the main thread) holds;
        /// false if it still does not hold after the timeout (default: Timeout).
        /// </summary>
        public static bool WaitUntil(Func<bool> condition, TimeSpan? timeout = null)
        {
            var end = DateTime.UtcNow + (timeout ?? Timeout);
            while (true)
            {
                var left = end - DateTime.UtcNow;
                try
                {
                    if (RunOnMainThread(() => Task.FromResult(condition()), left > TimeSpan.Zero ? left : TimeSpan.Zero))
                        return true;
                }
                catch (TimeoutException)
                {
                    return false;
                }
                if (DateTime.UtcNow > end)
                    return false;
                Thread.Sleep(20);
            }
        }

        /// <summary>Every line the phone printed, oldest first.</summary>
        public static IReadOnlyList<string> Log
        {
            get
            {
                lock (log)
                    return log.ToArray();
            }
        }

        public static void ClearLog()
        {
            lock (log)
                log.Clear();
        }

        /// <summary>The exceptions that ended the app (escaped work on the main thread).</summary>
        public static IReadOnlyList<Exception> Crashes
        {
            get
            {
                lock (crashes)
                    return crashes.ToArray();
            }
        }

        /// <summary>Writes a line to the console and to the log.</summary>
        public static void Print(string line)
        {
            lock (log)
                log.Add(line);
            Console.WriteLine(line);
        }

        internal static void Crash(Exception e)
        {
            lock (crashes)
                crashes.Add(e);
            Print("[crash] " + e);
            Activity[] running;
            lock (activities)
                running = activities.FindAll(a => !a.IsFinishing).ToArray();
            foreach (var activity in running)
                activity.Finish();
        }
    }
}
