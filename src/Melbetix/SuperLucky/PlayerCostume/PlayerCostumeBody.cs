/*
 * Body costume asset that runs the base attachment switch, then switches the body, feet and cape
 * skinned renderers between defaults captured in the shared static map and their own UI override
 * arrays; a null piece is skipped.
 */
using UnityEngine;
using Melbetix.Unity.Debug;

namespace Melbetix.SuperLucky.Player
{
    [UnityEngine.CreateAssetMenu]
    public class PlayerCostumeBody : PlayerCostume
    {
        public UnityEngine.SkinnedMeshRenderer Body;
        public UnityEngine.SkinnedMeshRenderer Feet;
        public UnityEngine.SkinnedMeshRenderer Cape;
        /// <summary>
        /// Empty by default, so UI mode leaves a piece with no materials unless overrides are
        /// assigned.
        /// </summary>
        public UnityEngine.Material[] UIMaterialOverridesBody = new UnityEngine.Material[] { };
        public UnityEngine.Material[] UIMaterialOverridesFeet = new UnityEngine.Material[] { };
        public UnityEngine.Material[] UIMaterialOverridesCape = new UnityEngine.Material[] { };

        public override void SwitchMode(Mode mode)
        {
            base.SwitchMode(mode);

            SwitchPieceMode(mode, Body, UIMaterialOverridesBody);
            SwitchPieceMode(mode, Feet, UIMaterialOverridesFeet);
            SwitchPieceMode(mode, Cape, UIMaterialOverridesCape);
        }

        private void SwitchPieceMode(Mode mode, SkinnedMeshRenderer renderer, Material[] overrides)
        {
            if (renderer == null)
            {
                return;
            }

            // This is the same first-call capture as for attachments: the renderer's materials at
            // that moment become its default.
            if (!_defaultMaterialsMap.ContainsKey(renderer))
            {
                _defaultMaterialsMap[renderer] = renderer.sharedMaterials;
            }

            renderer.sharedMaterials = (mode == Mode.Default) ? _defaultMaterialsMap[renderer] : overrides;
        }
    }
}
