/*
 * Stretches and turns this object each frame so it spans the segment between two anchor
 * transforms. It sits at their midpoint, points its forward axis from start toward end, and scales
 * by their distance. It destroys itself once either anchor is missing or destroyed. Anchors come
 * from the inspector or from SetAnchors.
 */
using UnityEngine;

namespace Melbetix.SuperLucky.Obstacles
{
    public class ArcBetweenAnchors : MonoBehaviour
    {
        [SerializeField]
        private Transform _startAnchor;

        [SerializeField]
        private Transform _endAnchor;

        [Tooltip("Whether or not to uniformly scale the X and Y dimensions of this object as it scales to reach the anchors.")]
        [SerializeField]
        private bool _scaleXY;

        private Vector3 _initialScale;

        public Transform StartAnchor
        {
            get
            {
                return _startAnchor;
            }
        }

        public Transform EndAnchor
        {
            get
            {
                return _endAnchor;
            }
        }

        public void SetAnchors(Transform startAnchor, Transform endAnchor)
        {
            _startAnchor = startAnchor;
            _endAnchor = endAnchor;
        }

        private void Start()
        {
            // Captured once, this is the size per world unit of distance; Update multiplies it
            // rather than compounding the current scale.
            _initialScale = transform.localScale;
        }

        private void Update()
        {
            // Unity's == also reports destroyed objects as null, so deleting an anchor removes the
            // arc on the next frame.
            if (_startAnchor == null || _endAnchor == null)
            {
                Object.Destroy(gameObject);
                return;
            }
            
            Vector3 startPosition = _startAnchor.position;
            Vector3 endPosition = _endAnchor.position;

            Vector3 direction = endPosition - startPosition;
            
            transform.rotation = Quaternion.LookRotation(direction);

            // With initial scale (1,1,1) and anchors 4 apart this gives (4,4,4); unless _scaleXY
            // is set, X and Y are reset to give (1,1,4), stretching only along forward.
            Vector3 scale = _initialScale * direction.magnitude;

            if (!_scaleXY)
            {
                scale.x = _initialScale.x;
                scale.y = _initialScale.y;
            }
            
            transform.localScale = scale;
            transform.position = (startPosition + endPosition) * 0.5f;
        }
    }
}
