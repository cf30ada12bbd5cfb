// Stand-in for Mono.Android (the Android OS as the app sees it): the application over a data folder
// on this machine, and activities with their life cycle. Android.StandIn.Phone creates both.
using System.IO;
using Android.Content;
using Android.Content.Res;
using Android.OS;
using Android.Views;

namespace Android.App
{
    public partial class Application
    {
        private readonly string packageName;
        private readonly AssetManager assets;
        private readonly Java.IO.File externalFilesDir;

        internal Application(string packageName, string externalFilesDir, string assetsFolder)
        {
            this.packageName = packageName;
            this.externalFilesDir = new Java.IO.File(externalFilesDir);
            assets = new AssetManager(assetsFolder);
        }

        public override Context ApplicationContext => this;

        public override string PackageName => packageName;

        public override AssetManager Assets => assets;

        public override Java.IO.File GetExternalFilesDir(string type) =>
            type == null ? externalFilesDir : new Java.IO.File(Path.Combine(externalFilesDir.Path, type));
    }

    public partial class Activity
    {
        private readonly View content;

        public Activity()
        {
            content = new View(this) { Id = Android.Resource.Id.Content };
        }

        public bool IsFinishing { get; private set; }

        protected internal virtual void OnCreate(Bundle savedInstanceState)
        {
        }

        protected internal virtual void OnStart()
        {
        }

        protected internal virtual void OnResume()
        {
        }

        /// <summary>The back key: by default the activity finishes.</summary>
        public virtual void OnBackPressed() => Finish();

        public virtual void Finish()
        {
            IsFinishing = true;
            Android.StandIn.Phone.Print("[activity] " + GetType().FullName + " finished");
        }

        public View FindViewById(int id) => content.FindViewById<View>(id);
    }
}
