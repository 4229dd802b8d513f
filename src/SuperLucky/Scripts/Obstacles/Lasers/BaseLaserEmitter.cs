/*
 * Base for laser emitters that pass activation and meta-state changes on to emitters linked to
 * them. Links are one-way entries added through AddLinkedEmitter. A busy flag stops cyclic links
 * from recursing: an emitter already broadcasting ignores calls that loop back to it.
 */
using System.Collections.Generic;
using UnityEngine;
using System;

namespace Melbetix.SuperLucky.Gameplay.Obstacles.Lasers
{
    public abstract class BaseLaserEmitter : MonoBehaviour
    {
        private bool _settingLaserActive;

        [SerializeField]
        private float _laserDistance = 10f;

        private List<BaseLaserEmitter> _linkedEmitters = new List<BaseLaserEmitter>();

        public void AddLinkedEmitter(BaseLaserEmitter emitter)
        {
            _linkedEmitters.Add(emitter);
        }

        private void ForEachLaser(Action<BaseLaserEmitter> forEach)
        {
            // With A linked to B and B linked to A, A's call reaches B, B calls back into A, and A
            // returns here, ending the cycle.
            if (_settingLaserActive)
            {
                return;
            }

            _settingLaserActive = true;

            // The finally clears the flag even if a linked call throws, so later broadcasts still
            // run.
            try
            {
                for (int i = 0; i < _linkedEmitters.Count; i++)
                {
                    BaseLaserEmitter emitter = _linkedEmitters[i];

                    // Destroyed emitters compare equal to null in Unity and are skipped.
                    if (emitter == null)
                    {
                        continue;
                    }

                    forEach(emitter);
                }
            }
            finally
            {
                _settingLaserActive = false;
            }
        }

        public virtual void SetLaserActive(bool beActive)
        {
            ForEachLaser(emitter => emitter.SetLaserActive(beActive));
        }

        public virtual void SetMetaState(bool state)
        {
            ForEachLaser(emitter => emitter.SetMetaState(state));
        }

        /// <summary>
        /// Empty here and not forwarded to linked emitters.
        /// </summary>
        public virtual void SetUseSmallVariant(bool state){}
    }
}
