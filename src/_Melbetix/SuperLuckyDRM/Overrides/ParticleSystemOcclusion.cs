/*
 * Draws a magenta wire box in the editor at the position plus Offset. Offset ignores rotation and
 * scale.
 */
using UnityEngine;

public class ParticleSystemOcclusion : MonoBehaviour
{
    public Vector3 Size = 3.0f*Vector3.one;
    public Vector3 Offset = Vector3.zero;

    private void OnDrawGizmos()
    {
        Gizmos.color = Color.magenta;
        Gizmos.DrawWireCube(transform.position+Offset,Size);
    }
}
