// The camera's post-processing settings that gameplay changes: how strongly the god rays glow.
using UnityEngine;

namespace Melbetix.SuperLucky.PostProcess
{
    public class PostProcess : MonoBehaviour
    {
        public float GodRayGlow = 1f;
    }
}
