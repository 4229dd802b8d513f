/*
 * Joins nearby instances with arc prefabs when the scene starts. Every enabled instance sits in
 * one static list shared by all instances. In Start each instance calls CreateArc _arcCount times.
 * Each call picks the active candidate within _arcRadius whose forward best matches its own,
 * skipping pairs already linked in either direction. It then spawns the prefab and hands that
 * prefab's ArcBetweenAnchors both transforms. An instance only sees others that were enabled
 * before its Start runs.
 */
using System.Collections.Generic;
using UnityEngine;

namespace Melbetix.SuperLucky.Obstacles
{
    public class AutoArcOnStart : MonoBehaviour
    {
        [SerializeField]
        private GameObject _arcPrefab;

        [SerializeField]
        private int _arcCount = 1;

        [SerializeField]
        private float _arcRadius = 1.0f;
        
        [SerializeField]
        private float _arcDot = 0.25f;

        /// <summary>
        /// OnEnable adds and OnDisable removes, so the list holds the instances currently enabled.
        /// </summary>
        private static List<AutoArcOnStart> _arcObjects = new List<AutoArcOnStart>();

        /// <summary>
        /// Checked from both sides in CreateArc, so once A records B, B will not also arc back to
        /// A.
        /// </summary>
        private List<Transform> _arcTargets = new List<Transform>();

        private void OnAwake()
        {
            if (enabled)
            {
                _arcObjects.Add(this);
            }
        }

        private void CreateArc()
        {
            // The prefab must carry ArcBetweenAnchors, because the spawned copy's component is
            // used below without a null check.
            if (_arcPrefab == null || _arcPrefab.GetComponent<ArcBetweenAnchors>() == null)
            {
                return;
            }
        
            AutoArcOnStart bestMatch = null;
            float bestMatchDot = 0;

            for (int i = 0; i < _arcObjects.Count; i++)
            {
                AutoArcOnStart arcObject = _arcObjects[i];

                if (arcObject == this ||
                    _arcTargets.Contains(arcObject.transform) ||
                    arcObject._arcTargets.Contains(transform) ||
                    !arcObject.gameObject.activeInHierarchy)
                {
                    continue;
                }

                // Compares squared lengths to avoid a square root; with radius 1, a candidate 0.9
                // away (0.81) passes and one 1.1 away (1.21) does not.
                if ((arcObject.transform.position - transform.position).sqrMagnitude > _arcRadius * _arcRadius)
                {
                    continue;
                }

                // For unit forward vectors this is the cosine of the angle between them; the
                // default 0.25 accepts headings up to about 75.5 degrees apart.
                float dot = Vector3.Dot(transform.forward, arcObject.transform.forward);

                if(dot < _arcDot)
                {
                    continue;
                }

                // The null test means the first passing candidate wins even when its dot is below
                // the initial 0, which matters if _arcDot is negative.
                if (bestMatch == null || dot > bestMatchDot)
                {
                    bestMatchDot = dot;
                    bestMatch = arcObject;
                }
            }

            if (bestMatch != null)
            {
                // Recorded before spawning so the next CreateArc pass from Start excludes this
                // target and picks another.
                _arcTargets.Add(bestMatch.transform);
                
                GameObject arcGameObject = Instantiate(_arcPrefab,
                                                       (transform.position +
                                                        bestMatch.transform.position) * 0.5f,
                                                       Quaternion.LookRotation(bestMatch.transform.position -
                                                                               transform.position));

                ArcBetweenAnchors arc = arcGameObject.GetComponent<ArcBetweenAnchors>();
                arc.SetAnchors(transform, bestMatch.transform);
            }
        }

        private void Start()
        {
            // Each pass adds at most one arc, so fewer than _arcCount appear when eligible
            // neighbours run out.
            for (int i = 0; i < _arcCount; i++)
            {
                CreateArc();
            }
        }

        private void OnEnable()
        {
            if(!_arcObjects.Contains(this))
            {
                _arcObjects.Add(this);
            }
        }

        private void OnDisable()
        {
            _arcObjects.Remove(this);
        }
    }
}
