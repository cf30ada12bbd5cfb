/*
 * Plays sound files with a given volume and duration, and the input click sound; SoundType names
 * the kinds of sound.
 */
namespace LorsaLio.SoundPlayer
{
    public interface IPlaySounds
    {
        void PlaySound(string soundFileName, int volume, int duration, bool androidOnMainThread = true);
        void PlayInputClick();
    }

    public enum SoundType { StartBeep, EndBeep, ShortBeep, InputClick, Initialize }
}
