using System.Media;

namespace Pling
{
    /// <summary>
    /// The alert sounds; each returns quietly where the machine has no sound device.
    /// </summary>
    public static class SoundPlay
    {
        public static void PlayGood()
        {
            SystemSounds.Asterisk.Play();
        }

        public static void PlayBad()
        {
            SystemSounds.Hand.Play();
        }
    }
}
