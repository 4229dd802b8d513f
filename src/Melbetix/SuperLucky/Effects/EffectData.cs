/*
 * Holds three inspector-filled lists on an asset and fires them together at one spot: named
 * effects through Effect.PlayUnattached, sound events through MelbetixAudio.PostEventAt, and
 * prefab copies through Instantiate. Callers keep a reference to the asset and call DoEffects,
 * which returns nothing and keeps no handle on what it spawned.
 */
using System.Collections.Generic;
using UnityEngine;
using Melbetix.Unity.Audio;

/// <summary>
/// Utility scriptable object for easily calling effects from anywhere.
/// </summary>
namespace Melbetix.SuperLucky.Effects
{
    [CreateAssetMenu(fileName = "EffectData", menuName = "Effects/EffectData", order = 2)]
    public class EffectData : ScriptableObject
    {
        #region Serialized Fields
        [SerializeField]
        private List<string> _effectStrings;

        [SerializeField]
        private List<string> _soundEffects;

        [SerializeField]
        private List<GameObject> _effectPrefabs;
        #endregion

        /// <summary>
        /// Runs the lists in the order effects, sounds, prefabs. A null or empty entry is skipped
        /// rather than ending the loop, so a blank inspector slot is harmless. Passing false for
        /// playSounds only suppresses the audio pass.
        /// </summary>
        public void DoEffects(Vector3 position, Quaternion rotation, bool playSounds = true)
        {
            for (int i = 0; i < _effectStrings.Count; i++)
            {
                string effectString = _effectStrings[i];

                if (string.IsNullOrEmpty(effectString))
                {
                    continue;
                }

                Effect.PlayUnattached(effectString, position, rotation);
            }

            if (playSounds)
            {
                for (int i = 0; i < _soundEffects.Count; i++)
                {
                    string soundEffect = _soundEffects[i];

                    if(string.IsNullOrEmpty(soundEffect))
                    {
                        continue;
                    }

                    MelbetixAudio.PostEventAt(soundEffect, position);
                }
            }

            for (int i = 0; i < _effectPrefabs.Count; i++)
            {
                GameObject effectPrefab = _effectPrefabs[i];

                if(effectPrefab == null)
                {
                    continue;
                }

                GameObject.Instantiate(effectPrefab, position, rotation);
            }
            
        }

        /// <summary>
        /// Shorthand for world-aligned rotation with sounds on.
        /// </summary>
        public void DoEffects(Vector3 position)
        {
            DoEffects(position, Quaternion.identity, true);
        }
    }
}
