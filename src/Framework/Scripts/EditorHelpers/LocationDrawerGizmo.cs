/*
 * In the editor it draws a magenta wire sphere of Radius around the position shifted by offset,
 * plus a line reaching 100 units up and down through the unshifted position.
 */
using UnityEngine;

namespace Melbetix.SuperLucky.EditorHelpers
{
    public class LocationDrawerGizmo : MonoBehaviour
    {
        #region Fields

        public float Radius = 2f;

        public Vector3 offset;

        #endregion

        #region User-generated code

        private void OnDrawGizmos()
        {
            Gizmos.color = Color.magenta;

            Gizmos.DrawWireSphere(transform.position + offset, Radius);
            Gizmos.DrawLine(transform.position, transform.position + Vector3.up * 100f);
            Gizmos.DrawLine(transform.position, transform.position + -Vector3.up * 100f);

            // Resets the gizmo colour so later gizmo drawing does not inherit magenta.
            Gizmos.color = Color.white;
        }

        #endregion
    }
}
