/*
 * Tests whether the box volumes on a game object are free of other physics colliders, and draws
 * those volumes in the Scene view. The static GameObject overload asks every PlatformBox in the
 * hierarchy to test itself. Each box turns its transform and scaled Size into a world-space box
 * and passes it down, merging its ignore rules into one predicate, to a Physics.OverlapBox query.
 */
using System;
using UnityEngine;

namespace Melbetix.SuperLucky.LevelGeneration
{
    using Physics = UnityEngine.Physics;
    public class PlatformBox : MonoBehaviour
    {
        private const float DefaultSizeInset = 0f;

        /// <summary>
        /// Full local extent, not half; scaled per axis by lossyScale, so Size (2,1,2) under
        /// lossyScale (1,2,1) tests a (2,2,2) box.
        /// </summary>
        public Vector3 Size = Vector3.one;

        public static bool IsSafe(GameObject go, GameObject toIgnore, float sizeInset = DefaultSizeInset, Func<Transform, bool> canIgnore = null)
        {

            // Matches only a root transform, so toIgnore is skipped only when it is itself a
            // hierarchy root.
            Func<Transform, bool> ignoreCondition = otherRoot =>
            {
                if (toIgnore != null && otherRoot == toIgnore.transform)
                {
                    return true;
                }
                
                if (canIgnore != null)
                {
                    return canIgnore(otherRoot);
                }

                return false;
            };

            // Includes go itself; with no boxes found the loop is skipped and the result is true.
            PlatformBox[] boxes = go.GetComponentsInChildren<PlatformBox>();

            for (var i = 0; i < boxes.Length; i++)
            {
                if (!boxes[i].IsSafe(sizeInset, ignoreCondition))
                {
                    return false;
                }
            }

            return true;
        }

        public static bool IsSafe(GameObject go, float sizeInset = DefaultSizeInset, Func<Transform, bool> canIgnore = null)
        {
            return IsSafe(go, null, sizeInset, canIgnore);
        }
        
        public static bool IsSafe(Func<Transform, bool> canIgnore, Vector3 boxPosition, Vector3 boxSize, Quaternion boxRotation)
        {
            // OverlapBox wants half extents, hence the 0.5; trigger colliders are never counted.
            foreach (var hit in Physics.OverlapBox(boxPosition, boxSize * 0.5f, boxRotation, Physics.AllLayers, QueryTriggerInteraction.Ignore))
            {
                // Comparing roots lets one ignore rule cover every child collider of that object.
                Transform otherRoot = hit.transform.root;

                if (canIgnore != null && canIgnore(otherRoot))
                {
                    continue;
                }
                        
                SpawnedObjectMeta spawnedObjectMeta = otherRoot.GetComponent<SpawnedObjectMeta>();

                // A root whose SpawnedObjectMeta reports not IsValid does not block placement.
                if (spawnedObjectMeta != null && !spawnedObjectMeta.IsValid)
                {
                    continue;
                }
                
                return false;

            }

            return true;
        }

        public static bool IsSafe(Transform boxRoot, Vector3 boxPosition, Vector3 boxSize, Quaternion boxRotation, Func<Transform, bool> canIgnore = null)
        {
            // The box's own root is always ignored so its own colliders do not fail the test.
            return IsSafe(root => root == boxRoot || (canIgnore != null && canIgnore(root)), boxPosition, boxSize, boxRotation);
        }

        public bool IsSafe(Transform root, float sizeInset = 0f, Func<Transform, bool> canIgnore = null)
        {
            // The inset comes off each full axis: size 2 with inset 0.1 tests 1.9, 0.05 less per
            // side.
            return IsSafe(root, transform.position, Vector3.Scale(Size, transform.lossyScale) - Vector3.one * sizeInset, transform.rotation, canIgnore);
        }
        
        public bool IsSafe(float sizeInset = DefaultSizeInset, Func<Transform,bool> canIgnore = null)
        {
            return IsSafe(transform.root, sizeInset, canIgnore);
        }

        private void OnDrawGizmos()
        {
            Gizmos.color = Color.cyan;
            // Drawing in local space makes the gizmo follow the box's position, rotation and
            // scale.
            Gizmos.matrix = transform.localToWorldMatrix;

            Gizmos.DrawWireCube(Vector3.zero, Size);

            Vector3 lines = Size * 0.5f;

            Gizmos.DrawLine(new Vector3(lines.x, lines.y, lines.z), Vector3.zero);
            Gizmos.DrawLine(new Vector3(-lines.x, lines.y, lines.z), Vector3.zero);
            Gizmos.DrawLine(new Vector3(lines.x, -lines.y, lines.z), Vector3.zero);
            Gizmos.DrawLine(new Vector3(-lines.x, -lines.y, lines.z), Vector3.zero);

            Gizmos.DrawLine(new Vector3(lines.x, lines.y, -lines.z), Vector3.zero);
            Gizmos.DrawLine(new Vector3(-lines.x, lines.y, -lines.z), Vector3.zero);
            Gizmos.DrawLine(new Vector3(lines.x, -lines.y, -lines.z), Vector3.zero);
            Gizmos.DrawLine(new Vector3(-lines.x, -lines.y, -lines.z), Vector3.zero);

            Gizmos.color = new Color(1, 1, 1, 0.25f);
            Gizmos.DrawCube(Vector3.zero, Size);
        }
    }
}
