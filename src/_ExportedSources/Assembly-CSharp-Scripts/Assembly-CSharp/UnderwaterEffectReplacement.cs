/*
 * Replaces named visual effects with configured effect setups during underwater levels. Start
 * fills a case-insensitive lookup, loading any missing prefab from the Effects folder by the
 * setup's name, and registers on the current global event node. Whenever all scenes finish
 * loading, the handler moves to the new node if the node has changed. The scene-loaded
 * subscription is added in Awake and removed in OnDestroy, so a destroyed component is no longer
 * called.
 */
using System;
using System.Collections.Generic;
using Melbetix.SuperLucky.Config;
using Melbetix.SuperLucky.Global;
using Melbetix.Unity.Events;
using Melbetix.Unity.Storage;
using UnityEngine;

public class UnderwaterEffectReplacement : Element
{
    [Serializable]
    public class UnderWaterEffectReplacment
    {
        public string ToReplace;
        public Effect.EffectSetup Replacement;
    }

    public List<UnderWaterEffectReplacment> UnderwaterReplacementEffects = new List<UnderWaterEffectReplacment>();
    private Dictionary<string, Effect.EffectSetup> _underwaterEffects = new Dictionary<string, Effect.EffectSetup>(StringComparer.OrdinalIgnoreCase);

    /// <summary>
    /// The node the handler is registered on, kept so a changed node can be detected and the old
    /// one unregistered.
    /// </summary>
    private EventNode _lastNode;

    void Awake()
    {
        GameConfiguration.OnAllScenesLoaded += OnAllScenesLoaded;
    }

    void OnDestroy()
    {
        GameConfiguration.OnAllScenesLoaded -= OnAllScenesLoaded;
    }

    void Start()
    {
        _lastNode = GlobalEvents.Node;
        Melbetix.Unity.Events.GlobalEvents.Node.RegisterEventHandler<EffectReplacementEvent>(OnReplacementEvent);

        foreach (var replacment in UnderwaterReplacementEffects)
        {
            if (string.IsNullOrEmpty(replacment.ToReplace)) continue;

            if (replacment.Replacement.Prefab == null)
            {
                // The loaded prefab is written back into the list entry's setup, so the lookup and
                // the list share the same object.
                replacment.Replacement.Prefab = ResourceLoader.Load<GameObject>("Effects/" + replacment.Replacement.Name);
            }

            _underwaterEffects[replacment.ToReplace] = replacment.Replacement;
        }
    }

    void OnAllScenesLoaded()
    {
        // An unchanged node needs nothing, which avoids registering the handler twice.
        if (GlobalEvents.Node != _lastNode)
        {
            if (_lastNode != null)
            {
                _lastNode.RemoveEventHandler<EffectReplacementEvent>(OnReplacementEvent);
            }

            _lastNode = GlobalEvents.Node;
            Melbetix.Unity.Events.GlobalEvents.Node.RegisterEventHandler<EffectReplacementEvent>(OnReplacementEvent);
        }
    }

    private void OnReplacementEvent(EffectReplacementEvent e)
    {
        // Only underwater levels replace anything; empty effect strings and unlisted names leave
        // the event untouched.
        if (GameConfiguration.Instance.ActiveLevelSettings.TypeOfLevel == LevelSettings.LevelType.Underwater)
        {
            if (string.IsNullOrEmpty(e.EffectString)) return;

            Effect.EffectSetup replacementEffect;

            if (_underwaterEffects.TryGetValue(e.EffectString, out replacementEffect))
            {
                e.ReplacementEffectSetup = replacementEffect;
            }
        }
    }
}
