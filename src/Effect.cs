// The effect player: a named effect is the prefab Resources/Effects/<name> (or Resources/Prefabs/<name> as a plain prefab)
// and the sound event of that name; it plays at a place or on an object, and a level may swap it (EffectReplacementEvent).
using System;
using System.Collections.Generic;
using Melbetix.Unity.Audio;
using Melbetix.Unity.Events;
using UnityEngine;

public class Effect : MonoBehaviour
{
    /// <summary>
    /// Pairs a requested name with the prefab loaded for it; a null Prefab is cached too, so a
    /// missing resource is searched for only once and after that plays only its sound.
    /// </summary>
    [Serializable]
    public class EffectSetup
    {
        public string Name;
        public GameObject Prefab;
    }

    public const string EffectFolder = "Effects/";

    /// <summary>
    /// Created by EnsureInstance on a hidden object that survives scene loads; it owns the lookup
    /// cache.
    /// </summary>
    private static Effect _instance;

    /// <summary>
    /// Keyed by the full Resources path and ignoring case, so "Spark" and "spark" share an entry,
    /// while an effect and a plain prefab with the same name stay apart through their folder
    /// prefix.
    /// </summary>
    private readonly Dictionary<string, EffectSetup> _setups = new Dictionary<string, EffectSetup>(StringComparer.OrdinalIgnoreCase);

    public static void EnsureInstance()
    {
        if (_instance == null)
        {
            var go = new GameObject("_Effects");
            DontDestroyOnLoad(go);
            _instance = go.AddComponent<Effect>();
        }
    }

    /// <summary>
    /// Without a position this plays at the world origin, with identity rotation.
    /// </summary>
    public static GameObject Play(string effect, Transform source = null, Vector3 position = default(Vector3), bool attach = true, bool ignoreEffectSound = false, bool asPrefab = false)
    {
        return Play(effect, source, position, Quaternion.identity, attach, ignoreEffectSound, asPrefab);
    }

    public static GameObject PlayUnattached(string effect, Vector3 position, Quaternion rotation)
    {
        return Play(effect, null, position, rotation, false, false, false);
    }

    public static GameObject Play(string effect, Transform source, Vector3 position, Quaternion rotation, bool attach, bool ignoreEffectSound, bool asPrefab)
    {
        // A null or empty name returns null before any sound or instance.
        if (string.IsNullOrEmpty(effect))
        {
            return null;
        }
        EnsureInstance();
        EffectSetup setup = _instance.Find(effect, asPrefab);
        if (GlobalEvents.HasInstance)
        {
            var replacement = new EffectReplacementEvent(setup, effect);
            GlobalEvents.Node.SendEvent(replacement);
            // Listeners may set ReplacementEffectSetup; if none does, the looked-up setup stays.
            setup = replacement.ReplacementEffectSetup ?? setup;
        }
        // The sound follows the requested name, not any replacement, and plays even when there is
        // no prefab.
        if (!ignoreEffectSound && MelbetixAudio.IsAudioEvent(effect))
        {
            if (attach && source != null)
            {
                MelbetixAudio.PostEventAttached(effect, source);
            }
            else
            {
                MelbetixAudio.PostEventAt(effect, position);
            }
        }
        if (setup.Prefab == null)
        {
            return null;
        }
        GameObject instance = Instantiate(setup.Prefab, position, rotation);
        // Drops the "(Clone)" suffix Unity adds, so the instance carries the prefab's name.
        instance.name = setup.Prefab.name;
        if (attach && source != null)
        {
            // Keeping world position means the instance stays where it was spawned and then moves
            // with the source.
            instance.transform.SetParent(source, true);
        }
        return instance;
    }

    private EffectSetup Find(string effect, bool asPrefab)
    {
        // Example: Find("Spark", false) loads "Effects/Spark"; with asPrefab it loads
        // GameDB.PrefabFolder + "Spark".
        string path = (asPrefab ? GameDB.PrefabFolder : EffectFolder) + effect;
        EffectSetup setup;
        if (!_setups.TryGetValue(path, out setup))
        {
            setup = new EffectSetup { Name = effect, Prefab = Resources.Load<GameObject>(path) };
            _setups[path] = setup;
        }
        return setup;
    }
}
