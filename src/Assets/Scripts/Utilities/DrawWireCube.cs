/*
 * Draws a CubeColor wire-cube gizmo of CubeSize in the object's local space, so its position,
 * rotation and scale apply.
 */
using UnityEngine;

public class DrawWireCube : MonoBehaviour
{
    public Vector3 CubeSize = Vector3.one;
    public Color CubeColor = Color.white;

    private void OnDrawGizmos()
    {
        Gizmos.color = CubeColor;
        Gizmos.matrix = transform.localToWorldMatrix;
        Gizmos.DrawWireCube(Vector3.zero, CubeSize);
    }
}
