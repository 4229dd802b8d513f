// Stand-in for UnityEngine.Animation and AnimationClip (Unity engine): a legacy animation plays its clip for the clip's length.
namespace UnityEngine
{
    public class AnimationClip : Object
    {
        public float length;
    }

    public class Animation : Behaviour
    {
        public AnimationClip clip;
        float playedTime = -1f;

        public bool isPlaying
        {
            get { return playedTime >= 0f; }
        }

        public bool Play()
        {
            playedTime = clip != null ? 0f : -1f;
            return isPlaying;
        }

        internal override void EngineUpdate()
        {
            if (isPlaying && (playedTime += Time.deltaTime) >= clip.length)
            {
                playedTime = -1f;
            }
        }
    }
}
