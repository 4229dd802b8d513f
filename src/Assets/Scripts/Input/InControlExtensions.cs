/*
 * Builds display data (icon, icon size, text term) for the bindings of an InControl action.
 * GetActiveBindingMetaDatas gathers the bindings of a plain action, or of every side action of a
 * one- or two-axis action. It keeps only keyboard/mouse sources or only the other sources,
 * depending on gamePad. For each binding it uses GetUniqueId as the key into the wide-icon and
 * hidden-term sets and the icon lookup. The static constructor fills those sets before any member
 * is used.
 */
using System.Collections.Generic;
using System.Linq;
using System.Runtime.InteropServices;
using I2.Loc;
using InControl;
using JetBrains.Annotations;
using Melbetix.Unity.Config;
using Melbetix.Unity.Debug;
using UnityEngine;

namespace Melbetix.SuperLucky.Input
{
    public static class InControlExtensions
    {
        private static readonly Vector2 DefaultIconSize;
        private static readonly Vector2 WideIconSize;
        /// <summary>
        /// Ids whose icon gets WideIconSize instead of DefaultIconSize.
        /// </summary>
        private static readonly HashSet<string> WideIconSet;
        /// <summary>
        /// Ids that get an empty KeyTerm, so only their icon carries meaning.
        /// </summary>
        private static readonly HashSet<string> HideTermSet;

        [StructLayout(LayoutKind.Sequential, Size = 1)]
        public struct InControlBindingMetaData
        {
            public InControlBindingMetaData(Texture2D icon, Vector2 desiredIconSize, string keyTerm)
                : this()
            {
                BindingImage = icon;
                DesiredIconSize = desiredIconSize;
                KeyTerm = keyTerm;
            }

            public Texture2D BindingImage { get; private set; }
            public Vector2 DesiredIconSize { get; private set; }
            public string KeyTerm { get; private set; }
        }

        /// <summary>
        /// An instance that is none of the three action types leaves bindingSources empty, so the
        /// result is empty and an error is reported. Items come in binding order: negative before
        /// positive, and X before Y.
        /// </summary>
        public static List<InControlBindingMetaData> GetActiveBindingMetaDatas(this IInputControl instance,
            bool gamePad)
        {
            PlayerAction playerActionInstance = instance as PlayerAction;
            PlayerOneAxisAction oneAxisInstance = instance as PlayerOneAxisAction;
            PlayerTwoAxisAction twoAxisInstance = instance as PlayerTwoAxisAction;

            var bindingSources = new List<BindingSource>();
            if (playerActionInstance != null)
            {
                // Replaces the empty list rather than appending to it.
                bindingSources = playerActionInstance.Bindings.ToList();
            }
            else if (oneAxisInstance != null || twoAxisInstance != null)
            {
                if (oneAxisInstance != null)
                {
                    bindingSources.AddRange(oneAxisInstance.negativeAction.Bindings);
                    bindingSources.AddRange(oneAxisInstance.positiveAction.Bindings);
                }
                else
                {
                    bindingSources.AddRange(twoAxisInstance.negativeXAction.Bindings);
                    bindingSources.AddRange(twoAxisInstance.positiveXAction.Bindings);
                    bindingSources.AddRange(twoAxisInstance.negativeYAction.Bindings);
                    bindingSources.AddRange(twoAxisInstance.positiveYAction.Bindings);
                }
            }

            List<InControlBindingMetaData> metaData = new List<InControlBindingMetaData>();
            // When gamePad is false, Key and Mouse sources are kept. When it is true, every other
            // source type is kept.
            IEnumerable<BindingSource> activeBindings = bindingSources.Where(x => x.IsKeyboardMouseSource() == !gamePad);
            foreach (BindingSource bindingSource in activeBindings)
            {
                string uniqueId = bindingSource.GetUniqueId();
                // Example: a key binding named "Space" is in both sets, so it gets an empty term
                // and a 120x30 icon size.
                string keyTerm = HideTermSet.Contains(uniqueId)
                    ? string.Empty
                    : LocalizationManager.GetTermForMouseKeyboardBinding(bindingSource);
                Vector2 desiredIconSize = WideIconSet.Contains(uniqueId) ? WideIconSize : DefaultIconSize;

                metaData.Add(new InControlBindingMetaData(UIInputManager.Instance.GetIconForBinding(uniqueId), desiredIconSize,
                    keyTerm));
            }

            // An empty list is still returned after logging, never null, so callers can iterate
            // without a check.
            if (metaData.Count == 0)
            {
                DebugMelbetix.LogError("Failed to match binding meta data for " + instance +
                                      " and gamePad is " + gamePad);
            }

            return metaData;
        }

        public static bool IsKeyboardMouseSource(this BindingSource instance)
        {
            return instance.BindingSourceType == BindingSourceType.KeyBindingSource ||
                   instance.BindingSourceType == BindingSourceType.MouseBindingSource;
        }

        /// <summary>
        /// These ids must match the strings in WideIconSet and HideTermSet. Device bindings use
        /// their control enum's name, and all other sources use their Name, such as "Left Arrow".
        /// </summary>
        public static string GetUniqueId(this BindingSource instance)
        {
            DeviceBindingSource deviceInstance = instance as DeviceBindingSource;
            if (deviceInstance != null)
            {
                return deviceInstance.Control.ToString();
            }
            return instance.Name;
        }

        static InControlExtensions()
        {
            DefaultIconSize = new Vector2(60f, 60f);
            // The wide size has the same area as the 60x60 default but is four times wider than it
            // is tall.
            WideIconSize = new Vector2(120f, 30f);
            WideIconSet = new HashSet<string>
            {
                "Space"
            };
            HideTermSet = new HashSet<string>
            {
                "Left Arrow",
                "Right Arrow",
                "Up Arrow",
                "Down Arrow",
                "Space",
                "Pad Enter",
                "Return"
            };
        }
    }
}
