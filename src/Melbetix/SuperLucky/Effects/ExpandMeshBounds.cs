/*
 * Enlarges this object's mesh bounding box once at start, so bounds-based checks such as culling
 * treat the mesh as bigger than its vertices.
 */
using UnityEngine;

namespace Melbetix.SuperLucky.Effects
{
    [RequireComponent(typeof(MeshFilter))]
    public class ExpandMeshBounds : MonoBehaviour
    {
        #region SERIALIZED
        [SerializeField]
        private Vector3 _boudsExpand = Vector3.zero;
        [SerializeField]
        private bool _infiniteExpand = false;
        #endregion

        private Mesh _thisMesh;

		void Start()
		{
			Bounds bounds = gameObject.GetComponent<MeshFilter>().mesh.bounds;
			
			if(_infiniteExpand)
			{
				bounds.extents = new Vector3(10000, 10000, 10000);
			}
			else
			{
				// Extents are half-sizes, so (1,1,1) plus (0.5,0,0) becomes (1.5,1,1), a total
				// growth of 1 along x, while the center stays put.
				bounds.extents += _boudsExpand;
			}

			gameObject.GetComponent<MeshFilter>().mesh.bounds = bounds;	
		}
    }
}
