/*
 * Holds a sound name and a Replacement that starts equal to it but can be overwritten publicly,
 * unlike SoundName.
 */
namespace Melbetix.Unity.Audio
{
    public class AudioReplacementEvent
    {
        public string Replacement;

        public string SoundName { get; private set; }

        public AudioReplacementEvent(string soundName)
        {
            Initialize(soundName);
        }

        /// <summary>
        /// Sets both values again, so an instance can be reused.
        /// </summary>
        public void Initialize(string soundName)
        {
            SoundName = Replacement = soundName;
        }
    }
}
