using UnityEngine;

namespace Melbetix.Unity.Audio
{
    // The id under which the sound engine tracks an object's playing events: the object's own instance id.
    public static class AudioGameObjectExtensions
    {
        public static int GetAudioInstanceID(this GameObject gameObject)
        {
            return gameObject.GetInstanceID();
        }
    }
}
