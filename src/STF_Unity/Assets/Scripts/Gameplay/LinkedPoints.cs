/*
 * Draws red editor gizmo lines joining each consecutive pair of listed points, so a chain of
 * transforms shows as a path.
 */
using UnityEngine;
using System.Collections.Generic;

using Melbetix.Unity.Debug;

[ExecuteInEditMode]
public class LinkedPoints : MonoBehaviour
{
    public List<Transform> Points = new List<Transform>();

    void OnDrawGizmos()
    {
        Gizmos.color = Color.red;
        for (int i = 1; i < Points.Count; i++)
        {
            Transform t0 = Points[i - 1];
            // A null entry skips only the two segments touching it, so the path breaks there.
            if (t0 == null)
            {
                continue;
            }
            Transform t1 = Points[i];
            if (t1 == null)
            {
                continue;
            }

            Gizmos.DrawLine(t0.position, t1.position);
        }
    }
}
