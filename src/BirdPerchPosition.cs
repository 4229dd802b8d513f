/*
 * Scatters ground spots and facings for birds to perch on, within a radius of this object, and
 * keeps a static registry of every enabled perch so callers can iterate them by index. A perch
 * also tracks which birds have claimed it, so callers can check CanAcceptBirds, then AddBird, then
 * GetPosition for a landing spot, and RemoveBird when the bird leaves. The registry follows
 * OnEnable and OnDisable, so indices shift whenever a perch is enabled or disabled.
 */
using System.Collections.Generic;
using UnityEngine;

namespace Melbetix.SuperLucky.Gameplay.AmbientLife
{
    using Physics = UnityEngine.Physics;
    public class BirdPerchPosition : MonoBehaviour
    {
        public const float MaxTraceDistance = 4F;

        /// <summary>
        /// Shared registry of enabled perches, filled in OnEnable and emptied in OnDisable;
        /// PerchCount and GetPerch read it.
        /// </summary>
        private static List<BirdPerchPosition> _allPerches = new List<BirdPerchPosition>();

        /// <summary>
        /// Raycast layer mask, built lazily on the first GetPosition call; zero means not built
        /// yet.
        /// </summary>
        private static int _traceLayer = 0;

        /// <summary>
        /// Zero or negative means no limit on birds (see CanAcceptBirds).
        /// </summary>
        public int MaxBirds;
        public float Radius = 1F;
        public bool UseAnyRotation = true;
        List<PathBird> _birds = new List<PathBird>();

        public static int PerchCount { get { return _allPerches.Count; } }

        public static BirdPerchPosition GetPerch(int index)
        {
            return _allPerches[index];
        }

        public bool CanAcceptBirds
        {
            get
            {
                // For example, MaxBirds 3 with three birds listed gives false, while MaxBirds 0 is
                // always true.
                return MaxBirds <= 0 || _birds.Count < MaxBirds;
            }
        }

        public void AddBird(PathBird bird)
        {
            // Guards against duplicate entries, so one bird counts only once toward MaxBirds.
            if (!_birds.Contains(bird))
            {
                _birds.Add(bird);
            }
        }

        public void RemoveBird(PathBird bird)
        {
            _birds.Remove(bird);
        }

        public void GetPosition(out Vector3 pos, out Quaternion rotation)
        {
            if (_traceLayer == 0)
            {
                // int.MaxValue sets the bits for layers 0 to 30; the Ignore Raycast layer bit is
                // then cleared.
                _traceLayer = int.MaxValue;
                _traceLayer &= ~(1 << LayerMask.NameToLayer("Ignore Raycast"));
            }

            // The offset's length is at most Radius; the extra Random.value factor pulls samples
            // toward the centre.
            Vector2 offset = UnityEngine.Random.insideUnitCircle * UnityEngine.Random.value * Radius;
            Vector3 testPos = transform.position + new Vector3(offset.x, 0F, offset.y);

            //trace to check ground height at that position, promote to Vector3 on ground

            RaycastHit hitResult;
            // If nothing is hit within MaxTraceDistance below the perch height, the spot keeps the
            // perch's own height.
            if (Physics.Raycast(testPos, Vector3.down, out hitResult, MaxTraceDistance, _traceLayer))
            {
                testPos = hitResult.point;
            }

            pos = testPos;

            if (UseAnyRotation)
            {
                rotation = Quaternion.AngleAxis(UnityEngine.Random.value * 360F, Vector3.up);
            }
            else
            {
                rotation = transform.rotation;
            }
        }

        private void OnEnable()
        {
            _allPerches.Add(this);
        }

        private void OnDisable()
        {
            _allPerches.Remove(this);
        }

        private void OnDrawGizmos()
        {
            HelperFunctions.DrawGizmoWireCircle(transform.position, Radius);
            // Small marker sphere drawn 0.2 units below the perch centre.
            Gizmos.DrawSphere(transform.position + (Vector3.down * 0.1F * 2F), 0.1F);
        }
    }
}
