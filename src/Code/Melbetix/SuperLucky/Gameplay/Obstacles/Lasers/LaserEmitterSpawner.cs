/*
 * Spawns one laser emitter per configured location on Awake, then switches them on or off
 * together, staggered over a set duration, or one by one from bit masks. A location with a linker
 * also gets an instance at each linked transform; these are registered on that location's root
 * emitter, not in this spawner's list, so counts, indices and mask bits cover root emitters only.
 * A proxy on a location is handed that location's root emitter. In the editor, each location is
 * drawn as a ray so the layout is visible without running.
 */
using System.Collections;
using System.Collections.Generic;
using UnityEngine;

namespace Melbetix.SuperLucky.Gameplay.Obstacles.Lasers
{
    public class LaserEmitterSpawner : MonoBehaviour
    {
        [SerializeField, Tooltip("How long it takes to activate the full list during a SetLasersActive call.")] 
        private float _laserActivationDuration;
        [SerializeField] private BaseLaserEmitter _laserEmitterPrefab;
        [SerializeField] private List<Transform> _emitterLocations = new List<Transform>();

        /// <summary>
        /// Root emitters in the order of non-null locations; a null location is skipped, so index i
        /// here can differ from index i in _emitterLocations.
        /// </summary>
        private List<BaseLaserEmitter> _emitters = new List<BaseLaserEmitter>();

        public int EmitterCount => _emitters.Count;

        public BaseLaserEmitter GetEmitter(int index)
        {
            return _emitters[index];
        }

        private IEnumerator SetLasersActiveRoutine(bool state)
        {
            // Spreads the duration evenly, e.g. 1 s over 4 emitters gives 0.25 s per step; with no
            // emitters the loop body never runs.
            float activationRate = _laserActivationDuration / _emitters.Count;
            float activationBegin = Time.time;
            for (int i = 0; i < _emitters.Count; ++i)
            {
                _emitters[i].SetLaserActive(state);
                // Each target time is measured from the routine's start, so frame overshoot on one
                // wait shortens the next instead of piling up; with 1 s and 4 emitters they switch
                // near 0, 0.25, 0.5 and 0.75 s.
                yield return new WaitForSeconds(activationBegin + (i + 1) * activationRate - Time.time);
            }
        }

        public void SetLaserActive(bool state)
        {
            // Each call starts its own coroutine; a zero or negative duration switches every
            // emitter in this frame.
            if (_laserActivationDuration > 0)
            {
                StartCoroutine(SetLasersActiveRoutine(state));
            }
            else
            {
                for (int i = 0; i < _emitters.Count; ++i)
                {
                    _emitters[i].SetLaserActive(state);
                }
            }
        }

        public void SetLaserMask(int mask)
        {
            for (int i = 0; i < _emitters.Count; ++i)
            {
                // Bit i drives emitter i, e.g. mask 5 (binary 101) enables emitters 0 and 2 and
                // disables the rest, immediately and without staggering.
                _emitters[i].SetLaserActive((mask & (1 << i)) != 0);
            }
        }

        public void SetMetaMask(int mask)
        {
            for (int i = 0; i < _emitters.Count; ++i)
            {
                // Same bit layout as SetLaserMask, but it drives the meta state.
                _emitters[i].SetMetaState((mask & (1 << i)) != 0);
            }
        }

        public void ActivateLasers()
        {
            SetLaserActive(true);
        }

        public void DeactivateLasers()
        {
            SetLaserActive(false);
        }

        private void Awake()
        {
            // With no prefab the list stays empty, so EmitterCount is zero and every setter does
            // nothing.
            if (_laserEmitterPrefab == null)
                return;

            for (int i = 0; i < _emitterLocations.Count; ++i)
            {
                Transform location = _emitterLocations[i];
                if (location == null)
                    continue;

                BaseLaserEmitter emitter = Instantiate(_laserEmitterPrefab, location);
                // Zeroing the local pose puts the instance exactly at its location, facing along
                // it.
                emitter.transform.localPosition = Vector3.zero;
                emitter.transform.localRotation = Quaternion.identity;
                _emitters.Add(emitter);

                LaserEmitterLinker linker = location.GetComponent<LaserEmitterLinker>();
                if (linker != null)
                {
                    // Keeps the location's emitter, since the emitter variable is reused for
                    // linked instances.
                    BaseLaserEmitter root = emitter;
                    for (int j = 0; j < linker.LinkedTransformCount; ++j)
                    {
                        location = linker.GetLinkedTransform(j);
                        if (location == null)
                            continue;
                        
                        emitter = Instantiate(_laserEmitterPrefab, location);
                        emitter.transform.localPosition = Vector3.zero;
                        emitter.transform.localRotation = Quaternion.identity;
                        root.AddLinkedEmitter(emitter);
                    }
                }

                // Reads the list again because location was overwritten by linked transforms
                // above.
                LaserEmitterProxy proxy = _emitterLocations[i].GetComponent<LaserEmitterProxy>();
                if (proxy != null)
                {
                    proxy.SetEmitter(_emitters[_emitters.Count - 1]);
                }
            }
        }

        private void OnDrawGizmos()
        {
            if (_laserEmitterPrefab == null)
                return;

            // Fallback ray length when the prefab is not a LaserEmitter.
            float laserDistance = 10f;
            if (_laserEmitterPrefab is LaserEmitter consistantEmitter)
            {
                laserDistance = consistantEmitter.LaserDistance;
            }

            for (int i = 0; i < _emitterLocations.Count; ++i)
            {
                Transform location = _emitterLocations[i];
                if (location == null)
                    continue;

                var proxy = location.GetComponent<LaserEmitterProxy>();
                if (proxy != null && proxy.UseAnimationControls)
                {
                    // Grey when hidden, yellow when visible but inactive, cyan when active with
                    // meta state set, red when active without it.
                    Gizmos.color = proxy.BeVisible ? (proxy.BeActive ? (proxy.MetaState ? Color.cyan : Color.red) : Color.yellow) : Color.grey;
                }
                else
                {
                    Gizmos.color = Color.red;
                }
                
                Gizmos.DrawRay(location.position, location.forward * laserDistance);
                
                var linker = location.GetComponent<LaserEmitterLinker>();
                if (linker != null)
                {
                    // Linked-transform rays are always yellow.
                    Gizmos.color = Color.yellow;
                    for (int j = 0; j < linker.LinkedTransformCount; ++j)
                    {
                        location = linker.GetLinkedTransform(j);
                        if (location == null)
                            continue;
                        
                        Gizmos.DrawRay(location.position, location.forward * laserDistance);
                    }
                }
            }
        }
    }
}
