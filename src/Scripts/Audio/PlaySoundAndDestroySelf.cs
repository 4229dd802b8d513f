/*
 * Plays Sound once at this object's position on Start, then destroys the GameObject whether or not
 * a sound was set.
 */
using UnityEngine;

namespace Melbetix.Unity.Audio
{
    public class PlaySoundAndDestroySelf : MonoBehaviour
    {
        public string Sound;

        private void Start()
        {
            if (!string.IsNullOrEmpty(Sound))
            {
                MelbetixAudio.PostEventAt(Sound, transform.position);
            }

            Destroy(gameObject);
        }
    }
}
