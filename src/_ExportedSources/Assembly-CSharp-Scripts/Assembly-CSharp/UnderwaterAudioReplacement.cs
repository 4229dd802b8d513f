/*
 * Swaps sound event names for configured replacements while an underwater level is active. Awake
 * builds a case-insensitive lookup from the inspector list and records the instance.
 * AfterLevelLoad registers that instance's handler on the global event node; if no instance has
 * woken yet, it defers registration to the next Awake. The handler sets the event's Replacement
 * only in underwater levels and only for listed sound names.
 */
using System;
using System.Collections.Generic;
using Melbetix.SuperLucky.Config;
using Melbetix.SuperLucky.Global;
using Melbetix.Unity.Audio;
using UnityEngine;

public class UnderwaterAudioReplacement : Element
{
    private static bool _registerOnAwake = false;
    private static UnderwaterAudioReplacement _instance = null;

    [Serializable]
    public class UnderWaterEffectReplacment
    {
        public string ToReplace;
        public string Replacement;
    }

    public List<UnderWaterEffectReplacment> UnderwaterReplacementAudio = new List<UnderWaterEffectReplacment>();
    private Dictionary<string, string> _underwaterEffects = new Dictionary<string, string>(StringComparer.OrdinalIgnoreCase);

    void Awake()
    {
        foreach (var replacment in UnderwaterReplacementAudio)
        {
            if (string.IsNullOrEmpty(replacment.ToReplace)) continue;
            // Entries with an empty ToReplace are skipped; a later entry with the same name,
            // ignoring case, overwrites an earlier one.
            _underwaterEffects[replacment.ToReplace] = replacment.Replacement;
        }

        _instance = this;

        if (_registerOnAwake)
        {
            // The flag is cleared so the deferred registration happens once.
            _registerOnAwake = false;

            AfterLevelLoad();
        }
    }

    public static void AfterLevelLoad()
    {
        if (_instance != null)
        {
            // Each call registers the handler again; nothing here removes it.
            Melbetix.Unity.Events.GlobalEvents.Node.RegisterEventHandler<AudioReplacementEvent>(_instance.OnReplacementEvent);
        }
        else
        {
            _registerOnAwake = true;
        }
    }
    
    private void OnReplacementEvent(AudioReplacementEvent e)
    {
        if (GameConfiguration.Instance != null && GameConfiguration.Instance.ActiveLevelSettings != null 
            && GameConfiguration.Instance.ActiveLevelSettings.TypeOfLevel == LevelSettings.LevelType.Underwater)
        {
            string replacementEffect;
            if (_underwaterEffects.TryGetValue(e.SoundName, out replacementEffect))
            {
                e.Replacement = replacementEffect;
            }
        }
    }
}
