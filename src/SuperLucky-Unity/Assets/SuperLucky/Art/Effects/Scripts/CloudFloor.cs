/*
 * Drives the cloud floor's shared material, writing the two tiling vectors and the displacement
 * into it every Update, in edit mode too. Getters expose those values and the floor's world
 * height. Because the material is the shared one, every renderer using it sees the change.
 */
using UnityEngine;
using Melbetix.Unity.Debug;

namespace Melbetix.SuperLucky.Effects
{
    /// <summary>
    /// Handles the material shared with all the clouds, and the floor itself of the scene. Provides global shader values.
    /// </summary>
    [ExecuteInEditMode]
    public class CloudFloor : MonoBehaviour
    {
        //declare reference variables
        [SerializeField] GameObject _cloudFloor;
        Material _cloudFloorMat;
        [SerializeField] float _displacment = 30;
        [SerializeField] Vector4 _tiling1 = new Vector4(1.0f, 1.0f, 1.0f, 0.0f);
        [SerializeField] Vector4 _tiling2 = new Vector4(0.03f, -0.03f, 0.0f, 0.0f);

        // Use this for initialization
        void Start()
        {
            if (_cloudFloor != null )
            {
                // Requires a MeshRenderer on the floor object. Without a floor reference, Update
                // changes nothing.
                _cloudFloorMat = _cloudFloor.GetComponent<MeshRenderer>().sharedMaterial;
            }
            else
            {
                DebugMelbetix.LogError("Cloud Floor reference is null", this);
            }
        }

        public float GetHeight()
        {
            return _cloudFloor.transform.position.y;
        }

        public float GetDisplacement()
        {
            return _displacment;
        }

        public Vector4 GetTiling1()
        {
            return _tiling1;
        }

        public Vector4 GetTiling2()
        {
            return _tiling2;
        }

        void Update()
        {

            // The material is taken only in Start, so swapping the floor object later has no
            // effect here.
            if (_cloudFloorMat != null )
            {
                //modify displacement & tilers
                _cloudFloorMat.SetVector("_Tiling1", _tiling1);
                _cloudFloorMat.SetVector("_Tiling2", _tiling2);
                _cloudFloorMat.SetFloat("_Displacement", _displacment);
            }
            
        }
    }
}
