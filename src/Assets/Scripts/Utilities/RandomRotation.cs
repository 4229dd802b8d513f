/*
 * Holds inspector settings only: which axes to rotate, a hard-angle option with its angle, and the
 * transforms to rotate.
 */
using UnityEngine;

namespace Melbetix.SuperLucky.Utilities
{
    
    public class RandomRotation : MonoBehaviour
    {
        public bool ShouldRotate;
        public bool RotateY = true;
        public bool RotateX;
        public bool RotateZ;
        public bool HardAnglesOnly;
        public float HardAngle = 90;
        public Transform[] ObjectsToRotate;
    }
}
