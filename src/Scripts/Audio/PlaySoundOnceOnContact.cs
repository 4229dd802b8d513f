/*
 * Plays SFX at its position on a collision while a non-kinematic Rigidbody is attached; without
 * one it never plays.
 */
using UnityEngine;

namespace Melbetix.Unity.Audio
{
    using Collision = UnityEngine.Collision;
    public class PlaySoundOnceOnContact : MonoBehaviour
    {
        public string SFX;

        private void OnCollisionEnter(Collision collision)
        {
            if (GetComponent<Rigidbody>() != null && !GetComponent<Rigidbody>().isKinematic)
            {
                if (!string.IsNullOrEmpty(SFX))
                {
                    MelbetixAudio.PostEventAt(SFX, transform.position);
                    // Clearing the name makes every later collision skip playback.
                    SFX = null;
                }
            }
        }
    }
}
