/*
 * Plays short bundled sounds and the system click. PlaySoundsAndroid maps each of the two known
 * file names to one lazily created SoundPlayerAndroid and reuses it. By default the call is posted
 * to the main thread. SoundPlayerAndroid finds the raw resource by reflection, sets an exponential
 * volume, starts playback, and after the given milliseconds stops and re-prepares the MediaPlayer
 * so it can play again.
 */
using Java.IO;
using System;
using Xamarin.Forms;
using System.IO;
using Android.Media;
using Android.Content.Res;
using LorsaLio.SoundPlayer;
using Android.Content;
using AndroidX.Core.Content;
using Debug = System.Diagnostics.Debug;
using PC = Plugin.CurrentActivity;
using Android.Views;
using Stream = System.IO.Stream;

namespace LorsaLio.Droid.SoundPlayer
{
    public class PlaySoundsAndroid : Java.Lang.Object, IPlaySounds
    {
        /// <summary>
        /// Created on first request and reused for later plays of the same sound.
        /// </summary>
        SoundPlayerAndroid startTestPlayer;
        SoundPlayerAndroid endTestPlayer;


        public void PlaySound(string soundFileName, int volume, int duration, bool androidOnMainThread = true)
        {
            try
            {
                SoundPlayerAndroid curPlayer = null;
                // Only "testStart.mp3" and "testEnd.wav" are matched, each with its own cached
                // player.
                switch (soundFileName)
                {
                    case "testStart.mp3":
                        if (startTestPlayer == null)
                        {
                            startTestPlayer = new SoundPlayerAndroid(soundFileName);
                        }
                        curPlayer = startTestPlayer;
                        break;
                    case "testEnd.wav":
                        if (endTestPlayer == null)
                        {
                            endTestPlayer = new SoundPlayerAndroid(soundFileName);
                        }
                        curPlayer = endTestPlayer;
                        break;
                }
                // By default playback is posted to the main thread; passing false plays on the
                // caller's thread.
                if (androidOnMainThread)
                {
                    Device.BeginInvokeOnMainThread(() =>
                    {
                        curPlayer.PlaySound(volume, duration);
                    });
                }
                else
                {
                    curPlayer.PlaySound(volume, duration);
                }
            }
            catch (Exception e)
            {
                if (ApplicationHelpers.HandleException(e))
                {
                    return;
                }
                throw;
            }
        }

        public void PlayInputClick()
        {
            // Plays the system click through the root content view. Android plays it only when
            // touch sounds are enabled.
            PC.CrossCurrentActivity.Current.Activity.FindViewById(Android.Resource.Id.Content).PlaySoundEffect(SoundEffects.Click);
        }
    }

    public class SoundPlayerAndroid
    {
        private MediaPlayer mediaPlayer;
        private int resourceId;

        public SoundPlayerAndroid(string soundFileName)
        {
            try
            {
                // The field name is the file name without its extension, so "testStart.mp3" reads
                // the static field "testStart". GetValue(null) reads a static field.
                resourceId = (int)ApplicationSpecific.RawResourceType.GetField(Path.GetFileNameWithoutExtension(soundFileName)).GetValue(null);
                // MediaPlayer.Create returns an already prepared player, so the first Start works
                // without Prepare.
                mediaPlayer = MediaPlayer.Create(Android.App.Application.Context, resourceId);
            }
            catch (Exception e)
            {
                // When HandleException returns true, construction ends early and mediaPlayer may
                // be left unset.
                if (ApplicationHelpers.HandleException(e))
                {
                    return;
                }
                throw;
            }
        }

        public void PlaySound(int volume, int duration)
        {
            try
            {
                // Maps volume 0 to 100 onto an exponential curve: 100 gives 1.0, 50 gives
                // exp(-4.2), about 0.015, and 0 gives about 0.0002.
                double linearVolume = Math.Exp((100 - volume) * -0.084);
                mediaPlayer.SetVolume((float)linearVolume, (float)linearVolume);
                mediaPlayer.Start();

                // The duration is in milliseconds, so 500 stops playback after half a second.
                Device.StartTimer(new TimeSpan(0, 0, 0, 0, duration), () =>
                {
                    mediaPlayer.Stop();
                    // After Stop, a MediaPlayer must be prepared again before Start, which lets
                    // the cached player be reused.
                    mediaPlayer.Prepare();
                    // Returning false makes the timer fire only once.
                    return false;
                });
            }
            catch (Exception e)
            {
                if (ApplicationHelpers.HandleException(e))
                {
                    return;
                }
                throw;
            }
        }

    }
}
