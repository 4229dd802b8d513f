/*
 * Moves this object beside a platform. It picks a random point on the line from the start
 * connector to the end connector, raises it and pushes it to a random side. The spot is kept only
 * if PlatformBox.IsSafe accepts it. Missing connector meta or an unsafe spot defers to the
 * fallback placer.
 */
using UnityEngine;

namespace Melbetix.SuperLucky.LevelGeneration
{
    public class FloatyObjectPlacer : SubObjectPlacer
    {
        [SerializeField]
        private Transform _centerAnchor = null;

        [SerializeField]
        private float _offsetDistanceToSide = 0;

        [SerializeField]
        private bool _rotationIsOnlyHorizontal;

        [SerializeField]
        private bool _lookIntoPlatform;

        [SerializeField]
        private float _upOffsetFromStartEndLine = 1f;

        /// <summary>
        /// Set to true only by a successful placement in this class. Never reset here.
        /// </summary>
        public bool WasUsed { get; private set; }

        public override bool TryPlacement(GameObject platform)
        {
            var meta = platform.GetComponent<SpawnedObjectMeta>();

            if (meta == null || meta.StartConnector == null || meta.EndConnector == null)
            {
                return TryFallbackPlacer(platform);
            }

            var dir = meta.EndPosition - meta.StartPosition;
            var rotDir = dir;

            if (_rotationIsOnlyHorizontal)
            {
                rotDir.y = 0;
            }

            // The offsets use the full slope direction, so "up" and "right" tilt with an inclined
            // platform. Only the facing rotation is flattened when _rotationIsOnlyHorizontal is
            // set.
            var dirRotation = Quaternion.LookRotation(dir);
            var rotation = Quaternion.LookRotation(rotDir);

            var pos = Vector3.Lerp(meta.StartPosition, meta.EndPosition, Random.value);
            pos += dirRotation * Vector3.up * _upOffsetFromStartEndLine;

            // With Random.value above 0.5 the object goes to the left (-1), otherwise to the
            // right.
            var sign = Random.value > 0.5f ? -1 : 1;
            var distOffset = sign * _offsetDistanceToSide;
            pos += dirRotation * Vector3.right * distOffset;

            if (_lookIntoPlatform)
            {
                // A positive offset puts the object on the right. Turning -90 degrees about up
                // swings its forward to the left, back toward the line, and the left side mirrors
                // this.
                var rot = distOffset > 0 ? -90 : 90;

                rotation *= Quaternion.AngleAxis(rot, Vector3.up);
            }

            transform.rotation = rotation;

            // Rotation is applied first, so the anchor's position already reflects the new
            // orientation. The whole transform is then shifted so the anchor, or the pivot when
            // there is no anchor, lands on pos.
            var centerPos = _centerAnchor != null ? _centerAnchor.position : transform.position;

            transform.position += (pos - centerPos);

            if (PlatformBox.IsSafe(gameObject, platform))
            {
                var wonkifier = GetComponent<Wonkifier>();

                if (wonkifier != null && wonkifier.RotationWonkPhase == Wonkifier.WonkPhase.PostPlacement)
                {
                    wonkifier.SetRotationWonkPhase(Wonkifier.WonkPhase.None);
                }

                WasUsed = true;
                return true;
            }

            return TryFallbackPlacer(platform);
        }
    }
}
