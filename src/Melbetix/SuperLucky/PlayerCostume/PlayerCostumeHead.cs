/*
 * Head costume asset that runs the base attachment switch, then switches the Head skinned renderer
 * between UIMaterialOverrides and its materials as first captured in the shared static map; a null
 * Head only skips that step.
 */
using UnityEngine;
using Melbetix.Unity.Debug;

namespace Melbetix.SuperLucky.Player
{
    [UnityEngine.CreateAssetMenu]
    public class PlayerCostumeHead : PlayerCostume
    {
        public UnityEngine.SkinnedMeshRenderer Head;
        public UnityEngine.Material[] UIMaterialOverrides;

        public override void SwitchMode(Mode mode)
        {
            base.SwitchMode(mode);

            if (Head == null)
            {
                return;
            }

            if (!_defaultMaterialsMap.ContainsKey(Head))
            {
                _defaultMaterialsMap[Head] = Head.sharedMaterials;
            }

            Head.sharedMaterials = (mode == Mode.Default) ? _defaultMaterialsMap[Head] : UIMaterialOverrides;
        }
    }
}
