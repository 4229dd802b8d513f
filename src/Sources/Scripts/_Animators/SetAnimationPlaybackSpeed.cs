/*
 * Sets the animator's playback speed from a configured default at start. When music sync is on, it
 * retunes that speed every frame from the current clip's tempo. The clip's length at the default
 * speed and its beat count give a beats-per-minute figure, which the audio system turns into a
 * normalized speed.
 */
using UnityEngine;
using Melbetix.Unity.Audio;

namespace Melbetix.SuperLucky.Animators
{
    public class SetAnimationPlaybackSpeed : MonoBehaviour
    {
        [Tooltip("The default playback speed for the animation.  Use this to scale the speed of playback (2.0 = 2X speed).")]
        [SerializeField]
        public float _defaultPlaybackSpeed = 1.0f;

        [Tooltip("The animation layer for the animation.  Almost always should be 0.")]
        [SerializeField]
        public int _animationLayer = 0;

        [Tooltip("How many music beats is the full animation supposed to play in?  Only used if we sync to music.")]
        [SerializeField]
        public int _defaultMusicBeatsInAnimation = 1;

        [Tooltip("Sync with music?")]
        [SerializeField]
        public bool _syncWithMusicTempo = false;

        private Animator _animator = null;

        void Start()
        {
            _animator = this.GetComponent<Animator>();
            if (_animator != null)
            {
                _animator.speed = _defaultPlaybackSpeed;
            }
        }

        // Update is called once per frame
        void Update()
        {
            if (_animator != null && _syncWithMusicTempo)
            {
                AnimatorClipInfo[] clipInfo = _animator.GetCurrentAnimatorClipInfo(_animationLayer);
                // Only the first clip on the layer is used, and when no clip is playing the speed
                // keeps its previous value.
                if (clipInfo.Length > 0)
                {
                    AnimationClip clip = clipInfo[0].clip;
                    // A 2 second clip at default speed 1 that spans 4 beats gives a loop length of
                    // 2, and then 60 / (2 / 4) = 120 beats per minute.
                    float dAnimLoopLength = clip.length / _defaultPlaybackSpeed;
                    float dBPSofAnimLoop = 60.0f / (dAnimLoopLength / _defaultMusicBeatsInAnimation);
                    _animator.speed = MelbetixAudio.GetNormalizedMusicPlaybackTempo(dBPSofAnimLoop);
                }
            }
        }
    }
}
