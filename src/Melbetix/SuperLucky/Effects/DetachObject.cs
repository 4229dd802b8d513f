using UnityEngine;

/// <summary>
/// Utility class that detaches an object from its parent when it starts.
/// </summary>

namespace Melbetix.SuperLucky.Effects
{
    /// <summary>
    /// Unparents once at Start; the world position stays and later parent movement no longer
    /// carries it.
    /// </summary>
    public class DetachObject : MonoBehaviour
    {
        private void Start()
        {
            transform.parent = null;
        }
    }
}
