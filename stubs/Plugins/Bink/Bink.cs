// Stand-in for the Bink video plug-in (RAD Game Tools): no decoding; a movie file here is JSON {"frames": N, "fps": F, "width": W, "height": H}, played in real time for its frames, with loops, pause and end.
using System;
using System.Collections.Generic;
using System.IO;
using Newtonsoft.Json;
using UnityEngine;

namespace BinkPlugin
{
    public static class Bink
    {
        public enum SoundTrackTypes
        {
            SndNone,
            SndSimple
        }

        public enum BufferingTypes
        {
            StreamUntilResident
        }

        // PlaybackState: 0 playing, 1 paused, 3 done. LoopsRemaining 0 means looping forever.
        public class Info
        {
            public uint Width;
            public uint Height;
            public uint FrameNum;
            public uint LoopsRemaining;
            public int PlaybackState;
        }

        private class Movie
        {
            [JsonProperty("frames")] public uint Frames;
            [JsonProperty("fps")] public float Fps;
            [JsonProperty("width")] public uint Width;
            [JsonProperty("height")] public uint Height;
            public float Time;
            public uint Loops = 1;
            public bool Paused;
            public bool Done;
        }

        private static readonly Dictionary<IntPtr, Movie> _movies = new Dictionary<IntPtr, Movie>();
        private static string _error = string.Empty;
        private static int _lastHandle;
        private static BinkRunner _runner;

        /// <summary>
        /// In this stub the movie is read from the start of the named file, and the sound,
        /// buffering and fileOffset arguments are ignored; the plug-in uses fileOffset to open a
        /// movie stored inside a larger file.
        /// </summary>
        public static IntPtr Open(string name, SoundTrackTypes soundType, int soundTrackStart, BufferingTypes bufferingType, ulong fileOffset)
        {
            Movie movie;
            try
            {
                movie = JsonConvert.DeserializeObject<Movie>(File.ReadAllText(name));
            }
            catch (Exception e)
            {
                _error = e.Message;
                return IntPtr.Zero;
            }
            if (movie == null || movie.Fps <= 0f)
            {
                _error = name + " holds no frame rate";
                return IntPtr.Zero;
            }
            if (_runner == null)
            {
                var go = new GameObject("Bink");
                UnityEngine.Object.DontDestroyOnLoad(go);
                _runner = go.AddComponent<BinkRunner>();
            }
            var handle = new IntPtr(++_lastHandle);
            _movies[handle] = movie;
            return handle;
        }

        public static string GetError()
        {
            return _error;
        }

        public static void Close(IntPtr bink)
        {
            _movies.Remove(bink);
        }

        public static void GetInfo(IntPtr bink, ref Info info)
        {
            Movie movie;
            if (!_movies.TryGetValue(bink, out movie))
                return;
            info.Width = movie.Width;
            info.Height = movie.Height;
            info.FrameNum = Math.Min((uint)(movie.Time * movie.Fps), Math.Max(movie.Frames, 1) - 1);
            info.LoopsRemaining = movie.Loops;
            info.PlaybackState = movie.Done ? 3 : movie.Paused ? 1 : 0;
        }

        // Plays the movie this many times (0: forever).
        public static void Loop(IntPtr bink, uint loops)
        {
            Movie movie;
            if (_movies.TryGetValue(bink, out movie))
                movie.Loops = loops;
        }

        // 0 resumes, any other value pauses.
        public static void Pause(IntPtr bink, int pause)
        {
            Movie movie;
            if (_movies.TryGetValue(bink, out movie))
                movie.Paused = pause != 0;
        }

        public static void Goto(IntPtr bink, uint frameNum, int flags)
        {
            Movie movie;
            if (!_movies.TryGetValue(bink, out movie))
                return;
            movie.Time = frameNum / movie.Fps;
            movie.Done = false;
        }

        internal static void Update(float deltaTime)
        {
            foreach (var movie in _movies.Values)
            {
                if (movie.Paused || movie.Done)
                    continue;
                movie.Time += deltaTime;
                var length = movie.Frames / movie.Fps;
                while (movie.Time >= length && !movie.Done)
                {
                    if (movie.Loops == 1 || length <= 0f)
                        movie.Done = true;
                    else
                    {
                        movie.Time = length > 0f ? movie.Time - length : 0f;
                        if (movie.Loops > 1)
                            movie.Loops--;
                    }
                }
            }
        }

        // Nothing is drawn: scheduling succeeds for an open, unpaused movie.
        public static int ScheduleToTexture(IntPtr bink, float x0, float y0, float x1, float y1, int depth, IntPtr renderTarget, uint renderTargetWidth, uint renderTargetHeight)
        {
            Movie movie;
            return _movies.TryGetValue(bink, out movie) && !movie.Paused ? 1 : 0;
        }

        public static void AllScheduled()
        {
        }

        public static void SetOverlayRenderBuffer(IntPtr renderBuffer, int width, int height)
        {
        }

        /// <summary>
        /// Always a null pointer in this stub; the plug-in returns a native render-event function.
        /// </summary>
        public static IntPtr GetUnityEventFunc()
        {
            return IntPtr.Zero;
        }

        /// <summary>
        /// Always 0 in this stub, whatever is named; the plug-in looks up where the file lies
        /// inside the archive.
        /// </summary>
        public static ulong GetFileOffset(string archivePath, string fileName)
        {
            return 0;
        }
    }

    internal class BinkRunner : MonoBehaviour
    {
        private void Update()
        {
            Bink.Update(Time.unscaledDeltaTime);
        }
    }
}
