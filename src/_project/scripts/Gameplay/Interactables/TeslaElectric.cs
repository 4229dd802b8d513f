/*
 * Models conductors that pass power along links formed by trigger overlaps. Each instance records
 * the other conductors whose colliders enter its trigger and draws a beam through their anchors.
 * While energized, it re-energizes those links every frame, so power spreads from link to link. An
 * instance turns on when a receptacle reports activation, or when a power source pushes power to
 * it after a pickup is used. Each frame, an energized instance that can no longer reach a power
 * source through the links turns itself off, and each on/off change fires a named shared signal.
 */
using System;
using System.Collections.Generic;
using Melbetix.SuperLucky.QuestSystem.Receptacle;
using Melbetix.Unity.Events;
using Melbetix.Unity.Debug;
using UnityEngine;
using Melbetix.SuperLucky.Gameplay.Pickups;

namespace Melbetix.SuperLucky.Gameplay.Interactables
{
    public class TeslaElectric : Element
    {
        [SerializeField, Tooltip("Is this a source of power to provide to conductors?")]
        private bool _powerSource;
        [SerializeField, Tooltip("Activates this game object when energized")]
        private GameObject _activateWhileEnergized;
        [SerializeField, Tooltip("Anchor point for sparks and other VFX")]
        private Transform _sparkAnchorTransform;
        [SerializeField, Tooltip("On/off signal fired when energized state changes")]
        private string _outputSignalName;

        private bool _energized;
        /// <summary>
        /// These links are one-way: a conductor is added on trigger enter without duplicates and
        /// removed on exit, and the list drives both the beam and the power search.
        /// </summary>
        private readonly List<TeslaElectric> _linkedTeslas = new List<TeslaElectric>();
        private LineRenderer _lineRenderer;

        private Vector3 AnchorPosition
        {
            get
            {
                return _sparkAnchorTransform != null ? _sparkAnchorTransform.position : transform.position;
            }
        }

        private void Start()
        {
            _lineRenderer = GetComponent<LineRenderer>();
            Events.RegisterEventHandler<PickupController.UsedEvent>(OnUse);
            Events.RegisterEventHandler<ReceptacleStateChangeEvent>(OnReceptacleChanged);
        }

        private void Update()
        {
            // Power is checked again every frame, so when a chain breaks, each conductor beyond
            // the break turns off in its own Update.
            if (_energized && !HasLinkedPowerSource(this))
            {
                SetEnergized(false);
            }

            if(_activateWhileEnergized != null)
            {
                _activateWhileEnergized.SetActive(_energized);
            }

            // purge any torn down teslas
            _linkedTeslas.RemoveAll(x => x == null);

            // update any lightning beam states
            if (_lineRenderer != null)
            {
                // Vertices run from this anchor through each linked anchor in list order, so two
                // links give the polyline self, L1, L2; with no links the count is zero and no
                // beam is drawn.
                List<Vector3> beamSegments = new List<Vector3>();
                if (_linkedTeslas.Count > 0)
                {
                    // add source position
                    beamSegments.Add(AnchorPosition);

                    // add linked teslas
                    for (int i = 0; i < _linkedTeslas.Count; ++i)
                    {
                        beamSegments.Add(_linkedTeslas[i].AnchorPosition);
                    }
                }

                _lineRenderer.SetVertexCount(beamSegments.Count);
                _lineRenderer.SetPositions(beamSegments.ToArray());
            }

            if (_energized)
            {
                // Pushing power after the source check lets energy advance at least one more link
                // per frame.
                EnergizeLinkedTeslas();
            }
        }

        private void OnTriggerEnter(Collider other)
        {
            var tesla = HelperFunctions.FindComponentUpwards<TeslaElectric>(other.gameObject);
            if(tesla != null && !_linkedTeslas.Contains(tesla))
            {
                _linkedTeslas.Add(tesla);
            }
        }

        private void OnTriggerExit(Collider other)
        {
            var tesla = HelperFunctions.FindComponentUpwards<TeslaElectric>(other.gameObject);
            if (tesla != null)
            {
                _linkedTeslas.Remove(tesla);
            }
        }

        private void OnUse(PickupController.UsedEvent e)
        {
            // The event's contents are not read, so any pickup use makes a power source energize
            // its current links but not itself.
            if (!_powerSource)
            {
                return;
            }
            EnergizeLinkedTeslas();
        }

        private void OnReceptacleChanged(ReceptacleStateChangeEvent e)
        {
            if(e.NewState == State.Activated)
            {
                SetEnergized(true);
            }
        }

        private void EnergizeLinkedTeslas()
        {
            for (int i = 0; i < _linkedTeslas.Count; ++i)
            {
                _linkedTeslas[i].SetEnergized(true);
            }
        }

        private void SetEnergized(bool state)
        {
            // Returning on an unchanged state means the signal fires only on transitions, with 1
            // for on and 0 for off.
            if (state == _energized)
            {
                return;
            }

            if(!string.IsNullOrEmpty(_outputSignalName))
            {
                SharedTrigger.SendSignal(_outputSignalName, state ? 1 : 0, gameObject);
            }
            _energized = state;
        }

        /// <summary>
        /// Depth-first search in which skip is the shared visited set, so cycles end. Example: A
        /// links B, and B links A and source C; A is marked, B is visited, A is skipped, and C
        /// returns true.
        /// </summary>
        private bool HasLinkedPowerSource(TeslaElectric tesla, HashSet<TeslaElectric> skip = null)
        {
            if(skip == null)
            {
                skip = new HashSet<TeslaElectric>();
            }
            skip.Add(tesla);

            if (tesla._powerSource)
            {
                return true;
            }

            for(int i = 0; i < tesla._linkedTeslas.Count; ++i)
            {
                if(skip.Contains(tesla._linkedTeslas[i]))
                {
                    continue;
                }

                if(HasLinkedPowerSource(tesla._linkedTeslas[i], skip))
                {
                    return true;
                }
            }
            return false;
        }
    }
}
