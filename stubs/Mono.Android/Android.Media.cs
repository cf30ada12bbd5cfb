// Stand-in for Mono.Android (the Android OS as the app sees it): a media player for a raw resource.
// There is no speaker here; the player keeps its state (prepared, playing, stopped) and volume.
namespace Android.Media
{
    public class MediaPlayer : Java.Lang.Object
    {
        private bool prepared = true;

        public int ResourceId { get; private set; }

        public bool IsPlaying { get; private set; }

        public float Volume { get; private set; } = 1;

        public static MediaPlayer Create(Android.Content.Context context, int resid) => new MediaPlayer { ResourceId = resid };

        public void SetVolume(float leftVolume, float rightVolume) => Volume = leftVolume;

        /// <summary>A stopped player must be prepared again before it can start.</summary>
        public void Start()
        {
            if (!prepared)
                throw new Java.Lang.IllegalStateException();
            IsPlaying = true;
        }

        public void Stop()
        {
            IsPlaying = false;
            prepared = false;
        }

        public void Prepare() => prepared = true;
    }
}

namespace Java.Lang
{
    public class IllegalStateException : System.Exception
    {
    }
}
