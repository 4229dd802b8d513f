/*
 * Asset that pairs transparent materials with opaque ones and answers lookups by material name.
 * Awake and OnValidate both rebuild a name-keyed dictionary from the serialized MaterialMappings
 * list, and GetOpaqueMaterial reads only that dictionary.
 */
using System;
using System.Collections.Generic;
using UnityEngine;

namespace Melbetix.SuperLucky.Effects
{
    [CreateAssetMenu(fileName = "TransparentToOpaqueMaterialMap", menuName = "Effects/TransparentToOpaqueMaterialMap", order = 2)]
    public class TransparentToOpaqueMaterialMap : ScriptableObject
    {
        private Dictionary<string, Material> _lookUpTableMaterials = new Dictionary<string, Material>();
        public List<TransparentToOpaqueMap> MaterialMappings;

        [Serializable]
        public struct TransparentToOpaqueMap
        {
            public Material TransparentMaterial;
            public Material OpaqueMaterial;
        }

        private void Awake()
        {
            InitializeAll();
        }

        private void OnValidate()
        {
            InitializeAll();
        }

        public void InitializeAll()
        {
            // Clearing first lets repeated rebuilds start fresh; Add throws if two kept pairs
            // share a transparent material name.
            _lookUpTableMaterials.Clear();
            for (var i = 0; i < MaterialMappings.Count; i++)
            {
                // Pairs missing either material are skipped, so they never resolve.
                if (MaterialMappings[i].OpaqueMaterial == null || MaterialMappings[i].TransparentMaterial == null)
                {
                    continue;
                }

                _lookUpTableMaterials.Add(MaterialMappings[i].TransparentMaterial.name, MaterialMappings[i].OpaqueMaterial);
            }
        }

        public Material GetOpaqueMaterial(Material transparentMat)
        {
            // Strips the suffix Unity appends to runtime material copies, so "Glass (Instance)"
            // looks up "Glass"; an unmatched name returns null.
            string key = transparentMat.name.Replace(" (Instance)", string.Empty);
            _lookUpTableMaterials.TryGetValue(key, out Material mat);
            return mat;
        }
    }
}
