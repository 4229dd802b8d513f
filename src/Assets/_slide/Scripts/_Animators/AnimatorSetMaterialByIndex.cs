/*
 * Swaps a renderer's shared material to one picked from a list by index.
 */
using System.Collections.Generic;
using UnityEngine;

namespace Melbetix.SuperLucky.Animators
{
    public class AnimatorSetMaterialByIndex : MonoBehaviour
    {
        [SerializeField]
        private Renderer _renderer;

        [SerializeField]
        private List<Material> _materials = new List<Material>();

        public void SetMaterialByIndex(int index)
        {
            // Out-of-range indices or a missing renderer leave the current material untouched.
            if (_renderer == null || index < 0 || index >= _materials.Count)
                return;

            _renderer.sharedMaterial = _materials[index];
        }
    }
}
