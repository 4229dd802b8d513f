/*
 * Caches the VideoPlayer and AudioSource on the same GameObject when it starts. The per-frame
 * Update has an empty body and acts on neither of them.
 */
using UnityEngine;
using Melbetix.Unity.Events;
using Melbetix.SuperLucky.WorldMap;
using UnityEngine.Video;

namespace Melbetix.SuperLucky.Ui
{
    public class SkipSequenceOnButtonPress : MonoBehaviour {

        private const string _introScene = "LW_Intro_Cinematic";

        VideoPlayer _videoPlayer;
        AudioSource _audioSource;

        void Start()
        {
            _videoPlayer = GetComponent<VideoPlayer>();
            _audioSource = GetComponent<AudioSource>();
        }

        void Update()
        {
        }
      }
}
