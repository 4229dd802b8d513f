/*
 * Starts a music event once the audio engine is ready, and posts a stop event when this component
 * is disabled.
 */
using System.Collections;
using UnityEngine;

namespace Melbetix.Unity.Audio
{
    public class MusicPlayInitialization : MonoBehaviour
    {
        public string MusicPlayEvent = "Music_Play";

        public string MusicStopEvent = "Music_Stop";

        public string MusicPauseEvent = "Unity_Pause";
        
        public string MusicResumeEvent = "Unity_Resume";

        /// <summary>
        /// Start runs as a coroutine that waits one frame per check, so the music is not posted
        /// before the engine is ready.
        /// </summary>
        private IEnumerator Start()
        {
            while (!MelbetixAudio.IsReady())
            {
                yield return null;
            }

            MelbetixAudio.PostMusicEvent(MusicPlayEvent);
        }

        private void OnDisable()
        {
            MelbetixAudio.PostEventAttached(MusicStopEvent, transform);
        }
    }
}
