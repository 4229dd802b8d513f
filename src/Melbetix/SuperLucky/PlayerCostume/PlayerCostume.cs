/*
 * Defines a costume asset: its attachments, coin price, unlock requirements and text terms, plus
 * switching the renderers it references between their own materials and UI override materials.
 * SwitchMode on the asset runs over each attachment. Each renderer's first-seen materials go into
 * one static map shared by all costumes and subclasses, and Default mode restores from that map.
 * UnlockStatus asks UnlockableContentManager afresh on every read.
 */
using System;
using System.Collections.Generic;
using Melbetix.Unity.Debug;
using Melbetix.SuperLucky.Records;
using static Melbetix.SuperLucky.Records.ObjectTable;
using Melbetix.Unity.Config;
using Melbetix.SuperLucky.Achievements;
using Melbetix.SuperLucky.DownloadableContent;
using Melbetix.SuperLucky.UnlockTracking;

namespace Melbetix.SuperLucky.Player
{
    public class PlayerCostume : UnityEngine.ScriptableObject
    {
        public enum Mode
        {
            Default,
            UI,
        }

        [System.Serializable]
        public struct Attachment
        {
            public string BoneName;
            public UnityEngine.GameObject MeshRenderer;
            public UnityEngine.Material[] UIMaterialOverrides;

            public void SwitchMode(Mode mode)
            {
                if (MeshRenderer == null)
                {
                    return;
                }

                // MeshRenderer holds a GameObject; a missing object or a missing MeshRenderer
                // component makes the switch do nothing.
                var meshRenderer = MeshRenderer.GetComponent<UnityEngine.MeshRenderer>();
                if (meshRenderer == null)
                {
                    return;
                }

                // Captures whatever materials the renderer has on the first call for it, in either
                // mode, so a renderer must show its default materials when first switched; later
                // calls never overwrite the entry.
                if (!_defaultMaterialsMap.ContainsKey(meshRenderer))
                {
                    _defaultMaterialsMap[meshRenderer] = meshRenderer.sharedMaterials;
                }

                meshRenderer.sharedMaterials = (mode == Mode.Default) ? _defaultMaterialsMap[meshRenderer] : UIMaterialOverrides;
            }
        }

        public Attachment[] Attachments;
        [UnityEngine.Tooltip("In coins")]
        public int Price = 0;
        public UnityEngine.Texture2D PreviewImage;
        public string TitleTerm;
        public string FlavorTextTerm;
        public bool OwnedByDefault = false;
        public int HubIndexUnlockedRequirement = -1;
        public string BlackboardSecretRequirement = string.Empty;
        public DownloadableContentStateManager.DlcPackageId DlcUnlockedRequirement;
        public string SecretRequirementReasonTerm = string.Empty;
        public string DesiredReactionAnimationEvent = string.Empty;
        public PlayerCostume MatchingCostume = null;

        public UnlockableContentManager.UnlockResult UnlockStatus { get {return UnlockableContentManager.Instance.GetUnlockStatus(HubIndexUnlockedRequirement, DlcUnlockedRequirement, BlackboardSecretRequirement); } }

        /// <summary>
        /// Static and keyed by renderer, so captured defaults outlive any single costume and are
        /// shared with PlayerCostumeBody and PlayerCostumeHead.
        /// </summary>
        protected static Dictionary<UnityEngine.Renderer, UnityEngine.Material[]> _defaultMaterialsMap = new Dictionary<UnityEngine.Renderer, UnityEngine.Material[]>();


        public virtual void SwitchMode(Mode mode)
        {
            for (int i = 0; i < Attachments.Length; i++)
            {
                Attachments[i].SwitchMode(mode);
            }
        }
    }
}
