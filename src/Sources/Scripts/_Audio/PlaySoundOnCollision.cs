/*
 * Posts an impact sound on collisions faster than a threshold. It picks a surface-specific event
 * when the other object carries a SurfaceModifier with a mapped material type. Start resolves the
 * ignored layer and builds a lookup from the serialized pair list. Each collision then checks
 * speed and layer, chooses the event, posts it attached to this object, and optionally sends the
 * impact speed as an RTPC.
 */
using System.Collections.Generic;
using Melbetix.Unity.Audio;
using UnityEngine;

namespace Melbetix.SuperLucky.Audio
{
    public class PlaySoundOnCollision : MonoBehaviour
    {
        private Dictionary<SurfaceMaterialType, string> _surfaceSounds = new Dictionary<SurfaceMaterialType, string>();

        [Range(0, 100)]
        public float magnitudeThreshold = 1f;

        public string ImpactEventName;
        public string ImpactRTPCName;

        public string IgnoreLayerName = "Player";
        private int _ignoreLayer;

        public List<MaterialTypeToEffectPair> SoundEffectPairs = new List<MaterialTypeToEffectPair>();
        
        [System.Serializable]
        public class MaterialTypeToEffectPair 
        {
            public SurfaceMaterialType MaterialType;
            public string Effect;
        }

        /// <summary>
        /// When several pairs share a material type, the first one in the list wins. Later
        /// duplicates are skipped.
        /// </summary>
        private void RebuildEffectDictionary()
        {
            _surfaceSounds.Clear();

            for (int i = 0; i < SoundEffectPairs.Count; ++i)
            {
                MaterialTypeToEffectPair effectPair = SoundEffectPairs[i];
                string effect;
                if (!_surfaceSounds.TryGetValue(effectPair.MaterialType, out effect))
                    _surfaceSounds[effectPair.MaterialType] = effectPair.Effect;
            }
        }

        private void Start()
        {
            // An unknown layer name yields -1, which no object's layer equals, so nothing is
            // ignored.
            _ignoreLayer = LayerMask.NameToLayer(IgnoreLayerName);
            RebuildEffectDictionary();
        }

        private void OnCollisionEnter(Collision collision)
        {
            // The speed must be strictly above the threshold. At threshold 1, a relative speed of
            // exactly 1 plays nothing.
            if (!(collision.relativeVelocity.magnitude > magnitudeThreshold) || collision.gameObject.layer == _ignoreLayer)
                return;

            string impactEventName = ImpactEventName;

            SurfaceMaterialType surfaceMaterial = SurfaceMaterialType.Default;
            SurfaceModifier surfaceModifier = collision.gameObject.GetComponent<SurfaceModifier>();
            if (surfaceModifier)
                surfaceMaterial = surfaceModifier.MaterialType;

            // Default surfaces, objects without a SurfaceModifier, unmapped types and empty mapped
            // strings all fall back to ImpactEventName.
            if (surfaceMaterial != SurfaceMaterialType.Default)
            {
                string surfaceSound;
                if (_surfaceSounds.TryGetValue(surfaceMaterial, out surfaceSound) && !string.IsNullOrEmpty(surfaceSound))
                    impactEventName = surfaceSound;
            }

            MelbetixAudio.PostEventAttached(impactEventName, gameObject.transform);
            // The RTPC receives the raw relative speed, so its range in the audio project must
            // cover speeds above the threshold.
            if (!string.IsNullOrEmpty(ImpactRTPCName))
                MelbetixAudio.SetRTPC(ImpactRTPCName, collision.relativeVelocity.magnitude, gameObject);
        }
    }
}
