// Stand-in for UnityEngine audio (Unity engine): sources play clips for their length in game time; no sound is made.
namespace UnityEngine
{
    public sealed class AudioClip : Object
    {
        public float length;
        public AudioDataLoadState loadState = AudioDataLoadState.Loaded;
    }

    public sealed class AudioSource : Behaviour
    {
        [System.NonSerialized] bool _playing, _paused;
        [System.NonSerialized] float _delay;
        public AudioClip clip;
        public bool playOnAwake = true, loop;
        public float volume = 1f, pitch = 1f;
        public float time;

        public bool isPlaying { get { return _playing && !_paused; } }

        public void Play()
        {
            PlayDelayed(0f);
        }

        public void PlayDelayed(float delay)
        {
            _playing = true;
            _paused = false;
            _delay = delay;
            time = 0f;
        }

        public void Stop()
        {
            _playing = _paused = false;
            time = 0f;
        }

        public void Pause() { _paused = true; }
        public void UnPause() { _paused = false; }

        internal override void EngineUpdate()
        {
            // AudioListener.pause is not checked, so sources keep advancing while it is set, where
            // Unity holds all sources paused.
            if (!_playing || _paused) return;
            float dt = Time.deltaTime;
            if (_delay > 0f)
            {
                _delay -= dt;
                if (_delay > 0f) return;
                dt = -_delay;
            }
            time += dt * pitch;
            float length = clip != null ? clip.length : 0f;
            if (time < length) return;
            if (loop && length > 0f) time %= length;
            else Stop();
        }

        internal override void EngineAwake()
        {
            if (playOnAwake && clip != null) Play();
        }
    }

    public sealed class AudioListener : Behaviour
    {
        public static float volume = 1f;
        public static bool pause;
    }

    public sealed class AudioLowPassFilter : Behaviour
    {
        public float cutoffFrequency = 5000f;
        public float lowpassResonanceQ = 1f;
    }

    public enum AudioDataLoadState
    {
        Unloaded, Loading, Loaded, Failed
    }

    public enum AudioType
    {
        UNKNOWN = 0, MPEG = 13, OGGVORBIS = 14, WAV = 20
    }
}
