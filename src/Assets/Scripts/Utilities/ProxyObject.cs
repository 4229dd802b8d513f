/*
 * Spawns an instance of a chosen prefab as a child of this object, both in the editor and in play
 * mode. SpawnProxyObject replaces any instance it spawned earlier. Start calls it every time in
 * edit mode, and in play mode only when spawning on start is enabled.
 */
using UnityEngine;

namespace Melbetix.SuperLucky.Utilities
{
    [ExecuteInEditMode]
    public class ProxyObject : MonoBehaviour
    {
        [SerializeField]
        private GameObject      _proxyPrefab;
        [SerializeField, HideInInspector]
        private GameObject      _previousProxyPrefab;
        [SerializeField, HideInInspector]
        private GameObject      _spawnedProxyObject;

        [SerializeField]
        private bool            _spawnOnStart = true;


        public void             SetProxyPrefab( GameObject proxyPrefab )
        {
            _proxyPrefab = proxyPrefab;
        }

        public void             SpawnProxyObject()
        {
            if( _spawnedProxyObject != null )
            {
                // DestroyImmediate works outside play mode, where the instance may also need
                // removing.
                DestroyImmediate( _spawnedProxyObject );
            }

            _previousProxyPrefab = _proxyPrefab;
            if( _proxyPrefab == null )
                return;

            _spawnedProxyObject = Instantiate( _proxyPrefab, Vector3.zero, Quaternion.identity );
            // Parenting with worldPositionStays false leaves the child at the local origin with no
            // local rotation.
            _spawnedProxyObject.transform.SetParent( transform, false );
        }

        void                    Start()
        {
            if( _spawnOnStart || !Application.isPlaying )
                SpawnProxyObject();
        }

    }
}
