/*
 * Each frame places, aims and stretches this object along the line from _start to _end, easing its
 * z scale toward half the distance so it grows over several frames. Nothing happens until both
 * points are assigned, either in the inspector or through SetLineRendererPoints.
 */
using UnityEngine;

namespace Melbetix.SuperLucky.Effects 
{
    /// <summary>
    /// Stretches an object between two points, similar to LineRenderer. Designed primarily for laser effects
    /// </summary>
    public class LineRenderer3D : MonoBehaviour
    {
        #region Public Inspector References
        /// <summary>
        /// This is multiplied by deltaTime to form the SmoothStep factor, which SmoothStep clamps
        /// to 1. At 60 frames per second, 10 moves about 0.17 of the way each frame.
        /// </summary>
        [Tooltip("Controls how fast to stretch the object to full 'length'")]
        [SerializeField]
        private float _smoothTimeFactor = 10;
        #endregion

        #region Private Vars
        [SerializeField]
        private Transform _start;
        [SerializeField]
        private Transform _end;

        [SerializeField]
        private Vector3 _offset;
        #endregion

        #region Public Interface
        public void SetLineRendererPoints(Transform start, Transform end)
        {
            _start = start;
            _end = end;
        }
        #endregion

        #region Unity Callbacks
        private void Update()
        {
            if (_start == null || _end == null)
                return;

            float deltaTime = Time.deltaTime;

            #region Objects
            Transform thisTransform = transform;
            #endregion

            #region Values
            Vector3 startPos = _start.position;
            Vector3 endPos = _end.position;
            Vector3 allDirDiff = endPos - startPos;
            float fullLength = allDirDiff.magnitude;
            Vector3 dirVector = allDirDiff;
            // Normalizing only when the points differ avoids dividing by zero when they coincide.
            if (fullLength > 0)
            {
                dirVector = dirVector / fullLength;
            }
            float localScaleZ = fullLength / 2;
            localScaleZ = Mathf.SmoothStep(thisTransform.localScale.z, localScaleZ, deltaTime * _smoothTimeFactor);
            #endregion

            // The object steps back from the end by the current z scale. With start (0,0,0), end
            // (0,0,10) and a settled scale of 5, it sits at (0,0,5), the midpoint. While the scale
            // is still growing, it sits nearer the end.
            thisTransform.position = endPos - ((dirVector * localScaleZ)) + _offset;
            thisTransform.rotation = Quaternion.LookRotation(dirVector);
            thisTransform.localScale = new Vector3(thisTransform.localScale.x, thisTransform.localScale.y, localScaleZ);
        }
        #endregion
    }
}
