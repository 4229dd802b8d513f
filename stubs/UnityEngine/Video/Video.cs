// Stand-in for UnityEngine.Video and MovieTexture (Unity engine): a clip plays for its length in game time; no picture is made.
using System.Collections.Generic;

namespace UnityEngine.Video
{
    public sealed class VideoClip : Object
    {
        public double length;
        public double frameRate = 30.0;
        public string originalPath = "";
        public ulong frameCount { get { return (ulong)(length * frameRate); } }
    }

    public sealed class VideoPlayer : Behaviour
    {
        public delegate void EventHandler(VideoPlayer source);
        public delegate void ErrorEventHandler(VideoPlayer source, string message);
        public delegate void FrameReadyEventHandler(VideoPlayer source, long frameIdx);

        readonly Dictionary<ushort, AudioSource> _audioTargets = new Dictionary<ushort, AudioSource>();
        readonly HashSet<ushort> _audioTracks = new HashSet<ushort>();
        VideoSource _source;
        VideoClip _clip;
        string _url = "";
        [System.NonSerialized] bool _preparing, _playing, _paused, _started, _prepared;
        [System.NonSerialized] double _time;
        public bool playOnAwake = true, isLooping, sendFrameReadyEvents;
        public float playbackSpeed = 1f;
        public Camera targetCamera;
        public VideoAudioOutputMode audioOutputMode = VideoAudioOutputMode.Direct;

        public event EventHandler prepareCompleted, started, loopPointReached;
        public event ErrorEventHandler errorReceived;
        public event FrameReadyEventHandler frameReady;

        public VideoSource source { get { return _source; } set { if (value != _source) Unload(); _source = value; } }
        public VideoClip clip { get { return _clip; } set { if (value != _clip) Unload(); _clip = value; } }
        public string url { get { return _url; } set { if (value != _url) Unload(); _url = value; } }
        public bool isPrepared { get { return _prepared; } }
        public bool isPlaying { get { return _playing && !_paused; } }
        /// <summary>
        /// A url source has length 0 here, so it raises loopPointReached and stops on the first
        /// played frame, whereas Unity plays the file for its real length.
        /// </summary>
        public double length { get { return _source == VideoSource.VideoClip && _clip != null ? _clip.length : 0.0; } }
        public ulong frameCount { get { return length > 0.0 ? _clip.frameCount : 0; } }
        public long frame { get { return _prepared && length > 0.0 ? (long)(_time * _clip.frameRate) : -1; } }
        bool hasContent { get { return _source == VideoSource.VideoClip ? _clip != null : !string.IsNullOrEmpty(_url); } }

        public double time
        {
            get { return _time; }
            set { _time = value < 0.0 ? 0.0 : value; }
        }

        /// <summary>
        /// Targets and enabled tracks are only stored, and no sound is played through them, unlike
        /// Unity.
        /// </summary>
        public void SetTargetAudioSource(ushort trackIndex, AudioSource source) { _audioTargets[trackIndex] = source; }
        public AudioSource GetTargetAudioSource(ushort trackIndex) { AudioSource s; return _audioTargets.TryGetValue(trackIndex, out s) ? s : null; }
        public void EnableAudioTrack(ushort trackIndex, bool enabled) { if (enabled) _audioTracks.Add(trackIndex); else _audioTracks.Remove(trackIndex); }
        public bool IsAudioTrackEnabled(ushort trackIndex) { return _audioTracks.Contains(trackIndex); }

        // Preparing finishes (or fails) on the next frame, as Unity's does some time later.
        public void Prepare()
        {
            if (!_prepared) _preparing = true;
        }

        public void Play()
        {
            Prepare();
            _playing = true;
            _paused = false;
        }

        public void Pause() { _paused = true; }
        public void Stop() { Unload(); }

        void Unload()
        {
            _playing = _paused = _preparing = _started = false;
            _prepared = false;
            _time = 0.0;
        }

        internal override void EngineUpdate()
        {
            if (_preparing)
            {
                _preparing = false;
                // With a url source, only an empty string fails here, and any other string
                // prepares without being opened, whereas Unity raises errorReceived when the url
                // cannot be read.
                if (!hasContent)
                {
                    _playing = false;
                    if (errorReceived != null) errorReceived(this, "VideoPlayer has no " + (_source == VideoSource.VideoClip ? "clip" : "url") + " to play");
                    return;
                }
                _prepared = true;
                if (prepareCompleted != null) prepareCompleted(this);
                return;
            }
            if (!_prepared || !_playing || _paused) return;
            if (!_started)
            {
                _started = true;
                if (started != null) started(this);
            }
            else _time += Time.deltaTime * playbackSpeed;
            if (sendFrameReadyEvents && frameReady != null) frameReady(this, frame);
            if (_time < length) return;
            if (loopPointReached != null) loopPointReached(this);
            if (isLooping && length > 0.0) _time %= length;
            else _playing = false;
        }

        internal override void EngineAwake()
        {
            if (playOnAwake && hasContent) Play();
        }
    }

    public enum VideoSource
    {
        VideoClip, Url
    }

    public enum VideoAudioOutputMode
    {
        None, AudioSource, Direct, APIOnly
    }
}

namespace UnityEngine
{
    public sealed class MovieTexture : Texture
    {
        [System.NonSerialized] float _startTime;
        [System.NonSerialized] bool _playing;
        public float duration;
        public bool loop;

        public bool isPlaying { get { return _playing && (loop || Time.time - _startTime < duration); } }

        public void Play()
        {
            _startTime = Time.time;
            _playing = true;
        }

        public void Stop() { _playing = false; }
    }
}
