// Stand-in for UnityEngine.Animation, AnimationState and AnimationClip (Unity engine): a legacy animation plays its clips by name, each for the clip's length.
using System.Collections.Generic;

namespace UnityEngine
{
    public class AnimationClip : Object
    {
        public float length;
    }

    public class AnimationState
    {
        public AnimationClip clip;
        public bool enabled;
        public float time;

        public float normalizedTime
        {
            get { return time / clip.length; }
            set { time = value * clip.length; }
        }
    }

    public class Animation : Behaviour
    {
        public AnimationClip clip;
        [SerializeField] AnimationClip[] m_Animations = new AnimationClip[0];
        List<AnimationState> states;

        List<AnimationState> States
        {
            get
            {
                if (states == null)
                {
                    states = new List<AnimationState>();
                    foreach (AnimationClip c in m_Animations)
                    {
                        states.Add(new AnimationState { clip = c });
                    }
                    if (clip != null && !states.Exists(s => s.clip == clip))
                    {
                        states.Add(new AnimationState { clip = clip });
                    }
                }
                return states;
            }
        }

        public AnimationState this[string name]
        {
            get { return States.Find(s => s.clip.name == name); }
        }

        public bool isPlaying
        {
            get { return States.Exists(s => s.enabled); }
        }

        public bool Play()
        {
            Stop();
            if (clip != null)
            {
                this[clip.name].enabled = true;
            }
            return isPlaying;
        }

        // Plays the named clip along with the others.
        public void Blend(string animation)
        {
            // Only enables the state; there is no weight or fade here, where Unity's Blend fades
            // the clip's weight toward a target over a fade length.
            this[animation].enabled = true;
        }

        public void Stop()
        {
            foreach (AnimationState s in States)
            {
                s.enabled = false;
                s.time = 0f;
            }
        }

        internal override void EngineUpdate()
        {
            foreach (AnimationState s in States)
            {
                // Every clip stops after its length, whatever its wrap mode, where Unity keeps a
                // looping clip playing.
                if (s.enabled && (s.time += Time.deltaTime) >= s.clip.length)
                {
                    s.enabled = false;
                    s.time = 0f;
                }
            }
        }
    }
}
