/*
 * Keeps a static registry of named links, where each name holds a list of inputs and a list of
 * outputs, and draws gizmo lines between matching inputs and outputs. The Draw* helpers build an
 * IOLink and pass it to OnNewInput or OnNewOutput, which draw lines to matching links already
 * registered under that name before adding the new one. TryRefresh uses reflection to register
 * every string field marked with SharedTriggerAttribute in the loaded scenes through
 * EnsureInstance, which draws nothing. CheckClear empties the registry every ClearInterval seconds
 * of real time, so drawing callers rebuild it on every pass.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;
using Melbetix.SuperLucky.EditorHelpers;
using UnityEngine;
using UnityEngine.SceneManagement;
using Melbetix.SuperLucky.Global;


using Melbetix.Events;
using Melbetix.Unity.Events;
using Debug = UnityEngine.Debug;

public static class VisualLinkManager
{
    /// <summary>
    /// Per-name bucket: inputs and outputs are kept apart so each side is matched only against the
    /// other.
    /// </summary>
    public class IOLinkCollection
    {
        public List<IOLink> Inputs = new List<IOLink>();
        public List<IOLink> Outputs = new List<IOLink>();
    }

    /// <summary>
    /// Object is the object that registered the link. TargetObject is the object a local link
    /// resolves to, and equals Object unless the local resolution below replaces it.
    /// </summary>
    public class IOLink
    {
        public string LinkName;
        public GameObject Object;
        public GameObject TargetObject;
        public bool IsLocal;
        public VisualLinkType LinkType;
        public IOLink(string linkName,GameObject go,VisualLinkType linkType)
        {
            LinkName = linkName;
            Object = go;
            TargetObject = go;
            // The "local_" prefix is matched ignoring case, so "Local_Door" is local and "door" is
            // not.
            IsLocal = linkName.StartsWith("local_", StringComparison.OrdinalIgnoreCase);
            LinkType = linkType;
            // A local link follows the RelaySharedTrigger's Target first, and then that target's
            // local-events object if one is found. If the relay's Target is null, TargetObject
            // ends up null.
            if (IsLocal)
            {
                //try and snag the local events target.
                RelaySharedTrigger relay = TargetObject.GetComponent<RelaySharedTrigger>();
                if (relay != null)
                {
                    TargetObject = relay.Target;
                    if (TargetObject != null)
                    {
                        var le = TargetObject.transform.FindLocalEvents(false);
                        if (le != null)
                        {
                            TargetObject = le.gameObject;
                        }
                    }
                }
            }

        }
    }

    /// <summary>
    /// ClearInterval is measured in realtimeSinceStartup seconds, while _refreshCooldown is
    /// measured in unscaledTime seconds.
    /// </summary>
    public const float ClearInterval = .5f;
    private static float _lastClearTime = 0f;
    private const float _refreshCooldown = 1f;

    public static IEnumerable<KeyValuePair<string, IOLinkCollection>> AllTheLinks
    {
        get
        {
            foreach (var kvp in _collectionsByName)
            {
                yield return kvp;
            }
        }
    }

    /// <summary>
    /// Name lookups ignore case, so "Door" and "door" share one collection.
    /// </summary>
    private static Dictionary<string, IOLinkCollection> _collectionsByName = new Dictionary<string, IOLinkCollection>(StringComparer.OrdinalIgnoreCase);

    private static IOLinkCollection GetOrCreateCollection(string name)
    {
        IOLinkCollection collection;
        if (!_collectionsByName.TryGetValue(name, out collection))
        {
            collection = new IOLinkCollection();
            _collectionsByName[name] = collection;
        }
        return collection;
    }

    public static void CheckClear()
    {
        // If real time reads lower than the last clear, the stamp is resynced without clearing.
        // Otherwise a clear happens once more than ClearInterval has passed; for example, with the
        // last clear at 10, a call at 10.3 keeps the registry and a call at 10.6 wipes it.
        if (Time.realtimeSinceStartup < _lastClearTime)
            _lastClearTime = Time.realtimeSinceStartup;
        else if (Time.realtimeSinceStartup > _lastClearTime + ClearInterval)
        {
            _lastClearTime = Time.realtimeSinceStartup;
            _collectionsByName.Clear();
            // Resetting _lastRefresh to -1 lets the next TryRefresh rescan straight away, because
            // unscaledTime minus -1 is always at least 1.
            _lastRefresh = -1;
        }
    }

    private static float _lastRefresh = -1;

    public static void TryRefresh()
    {
        // TryRefresh rescans at most once per second of unscaled time; the initial -1 lets the
        // first call through.
        if (Time.unscaledTime - _lastRefresh < _refreshCooldown)
            return;
        _lastRefresh = Time.unscaledTime;

        List<Component> components = new List<Component>();
        for (int sceneIndex = 0; sceneIndex < SceneManager.sceneCount; ++sceneIndex)
        {
            var scene = SceneManager.GetSceneAt(sceneIndex);
            if (!scene.isLoaded)
                continue;
            // Inactive children are included. Types whose namespace starts with "UnityEngine" are
            // skipped, and so are types in the global namespace, whose Namespace is null.
            components.AddRange(
                scene
                .GetRootGameObjects()
                .SelectMany(go => go.GetComponentsInChildren<Component>(true))
                .Where(c => c!=null && c.GetType() != null && c.GetType().Namespace != null && !c.GetType().Namespace.StartsWith("UnityEngine")));
        }

        const BindingFlags flagsAllMembers = BindingFlags.Instance
                                                        | BindingFlags.Public
                                                        | BindingFlags.NonPublic;

        // Instance, Public and NonPublic find this type's own fields and inherited public fields,
        // but not private fields declared on base classes.
        var componentHasInputsOrOutputs =
            components
            .Where(c => c.GetType().GetFields(flagsAllMembers).Any(f => f.GetCustomAttributes(typeof(SharedTriggerAttribute), false).Any()));

        foreach (var comp in componentHasInputsOrOutputs)
        {
            var fields = comp
                .GetType()
                .GetFields(flagsAllMembers)
                .Where(f => f.GetCustomAttributes(typeof(SharedTriggerAttribute), false).Any()).ToArray();

            foreach (var field in fields)
            {
                SharedTriggerAttribute trigger = field.GetCustomAttributes(typeof(SharedTriggerAttribute), false).FirstOrDefault() as SharedTriggerAttribute;
                if (trigger == null) continue;

                // Only string-valued fields count: non-string or null values give null and are
                // skipped, while empty strings still get through.
                string value = field.GetValue(comp) as string;
                if (value == null) continue;
                // The scan only registers links; nothing is drawn from it.
                EnsureInstance(value, comp, trigger.LinkType, trigger.IsOutput);
            }
        }
    }

    /// <summary>
    /// CheckClear runs before the lookup, so a stale registry may be wiped just before this input
    /// becomes its first new entry.
    /// </summary>
    private static void OnNewInput(IOLink input)
    {
        if (string.IsNullOrEmpty(input.LinkName))
            return;
        if (input.Object == null)
        {
            return;
        }
        CheckClear();

        var collection = GetOrCreateCollection(input.LinkName);

        //See if we have an existing input to this object/intopu
        var existing = collection.Inputs.Find(o => o.IsLocal == input.IsLocal && o.Object == input.Object && o.TargetObject == input.TargetObject);
        if (existing != null)
            return;

        for (int j = 0; j < collection.Outputs.Count; ++j)
        {
            var o = collection.Outputs[j];
            if (o.Object == null)
                continue;

            if (o.LinkType != input.LinkType)
                continue;

            // A local input pairs only with local outputs whose resolved TargetObject is this
            // input's own object. A global input pairs with any global output of the same type.
            if (input.IsLocal)
            {
                if (!o.IsLocal)
                    continue;
                if (o.TargetObject != input.Object)
                    continue;
            }
            else
            {
                if (o.IsLocal)
                    continue;
            }
            Gizmos.color = Color.green;
            Gizmos.DrawLine(o.Object.transform.position, input.Object.transform.position);
        }

        // The yellow upward ray marks each newly added input, whether or not it matched anything.
        Gizmos.color = Color.yellow;
        Gizmos.DrawRay(input.Object.transform.position, Vector3.up);
        
        collection.Inputs.Add(input);
    }

    /// <summary>
    /// Hands matching links of the same name, type and locality to the callback until it returns
    /// true. Unlike the draw paths it neither clears the registry nor checks local targets, and it
    /// creates an empty collection for unknown names.
    /// </summary>
    public static void FindLinks(IOLink link, bool lookForInputs, Func<IOLink, bool> callback)
    {
        if (string.IsNullOrEmpty(link.LinkName))
            return;
        if (link.Object == null)
        {
            return;
        }

        var collection = GetOrCreateCollection(link.LinkName);

        var lookingFor = lookForInputs ? collection.Inputs : collection.Outputs;

        for (int j = 0; j < lookingFor.Count; ++j)
        {
            var o = lookingFor[j];
            if (o.Object == null)
                continue;

            if (o.LinkType != link.LinkType)
                continue;

            if (link.IsLocal)
            {
                if (!o.IsLocal)
                    continue;
            }
            else
            {
                if (o.IsLocal)
                    continue;
            }

            //Give back the match - return true to stop searching!
            if (callback(o))
                return;
        }
    }

    /// <summary>
    /// Mirror of OnNewInput for outputs: a local output pairs only with local inputs whose object
    /// is this output's resolved TargetObject.
    /// </summary>
    private static void OnNewOutput(IOLink output)
    {
        if (string.IsNullOrEmpty(output.LinkName))
            return;

        if (output.Object == null)
        {
            return;
        }

        CheckClear();

        var collection = GetOrCreateCollection(output.LinkName);


        //Look for an existing output (likely have multiple connections)
        var existing = collection.Inputs.Find(o => o.IsLocal == output.IsLocal && o.Object == output.Object && o.TargetObject == output.TargetObject);
        if (existing != null)
            return;

        for (int j = 0; j < collection.Inputs.Count; ++j)
        {
            var o = collection.Inputs[j];
            if (o.Object == null)
                continue;

            if (o.LinkType != output.LinkType)
                continue;

            if (output.IsLocal)
            {
                if (!o.IsLocal)
                    continue;
                if (o.Object != output.TargetObject)
                    continue;
            }
            else
            {
                if (o.IsLocal)
                    continue;
            }

            // Trigger links are drawn green; every other link type uses the fixed colour (0.625,
            // 0, 1).
            Gizmos.color = o.LinkType == VisualLinkType.Trigger ? Color.green : new Color(0.625f, 0f, 1f);
            Gizmos.DrawLine(o.Object.transform.position, output.Object.transform.position);
        }

        Gizmos.color = Color.yellow;
        Gizmos.DrawRay(output.Object.transform.position, Vector3.up);
        collection.Outputs.Add(output);
    }

    /// <summary>
    /// The name check comes before building the IOLink, because the constructor calls StartsWith
    /// and would throw on a null name.
    /// </summary>
    public static void DrawInput(string name, GameObject go,VisualLinkType linkType)
    {
        if (string.IsNullOrEmpty(name))
            return;

        IOLink link = new IOLink(name, go,linkType);
        OnNewInput(link);
    }
    public static void DrawOutput(string name, GameObject go, VisualLinkType linkType)
    {
        if (string.IsNullOrEmpty(name))
            return;

        IOLink link = new IOLink(name, go,linkType);
        OnNewOutput(link);
    }
    /// <summary>
    /// Component overloads forward to the GameObject versions using the component's gameObject.
    /// </summary>
    public static void DrawInput(string name, Component comp,VisualLinkType linkType)
    {
        DrawInput(name, comp.gameObject,linkType);
    }
    public static void DrawOutput(string name, Component comp, VisualLinkType linkType)
    {
        DrawOutput(name, comp.gameObject,linkType);
    }

    //Helper methods so we don't have to always pass link type
    public static void DrawInputTrigger(string name, GameObject go)
    {
        DrawInput(name, go, VisualLinkType.Trigger);
    }
    public static void DrawOutputTrigger(string name, GameObject go)
    {
        DrawOutput(name, go, VisualLinkType.Trigger);
    }
    public static void DrawInputTrigger(string name, Component comp)
    {
        DrawInputTrigger(name, comp.gameObject);
    }
    public static void DrawOutputTrigger(string name, Component comp)
    {
        DrawOutputTrigger(name, comp.gameObject);
    }

    public static void DrawInputSignal(string name, GameObject go)
    {
        DrawInput(name, go, VisualLinkType.Signal);
    }
    public static void DrawOutputSignal(string name, GameObject go)
    {
        DrawOutput(name, go, VisualLinkType.Signal);
    }
    public static void DrawInputSignal(string name, Component comp)
    {
        DrawInputSignal(name, comp.gameObject);
    }
    public static void DrawOutputSignal(string name, Component comp)
    {
        DrawOutputSignal(name, comp.gameObject);
    }

    /// <summary>
    /// Adds a link to the chosen list unless one already has the same locality, object and resolved
    /// target. It neither clears the registry nor draws anything. stringValue must be non-null
    /// because the IOLink constructor calls StartsWith on it; TryRefresh skips null values before
    /// calling this.
    /// </summary>
    public static void EnsureInstance(string stringValue, Component componentOwner, VisualLinkType linkType,bool isOutput)
    {
        //Pass a game object that might have the local events object
        IOLink link = new IOLink(stringValue, componentOwner.gameObject, linkType);
        IOLinkCollection collection = GetOrCreateCollection(link.LinkName);
        var list = isOutput ? collection.Outputs : collection.Inputs;
        var existing = list.Find(o => o.IsLocal == link.IsLocal && o.Object == link.Object && o.TargetObject == link.TargetObject);
        if (existing == null)
        {
            list.Add(link);
        }
    }
}
