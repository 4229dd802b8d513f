// Stand-in for GoKit (Prime31 tween library): tweens of transform properties, material colours, splines and shakes, with chains, eases and handlers, run each frame.
using System;
using System.Collections.Generic;
using System.IO;
using UnityEngine;

/// <summary>
/// Only five eases exist in this stub; GoKit's own enum has many more, such as the cubic, back,
/// elastic and bounce families.
/// </summary>
public enum GoEaseType
{
    Linear,
    QuadIn,
    QuadOut,
    SineOut,
    SineInOut
}

public enum GoLoopType
{
    RestartFromBeginning,
    PingPong
}

/// <summary>
/// Only Position exists in this stub, and shake ignores its shakeType argument; GoKit's flags enum
/// can also shake scale and Euler angles.
/// </summary>
public enum GoShakeType
{
    Position = 1
}

public enum GoTweenState
{
    Running,
    Paused,
    Complete,
    Destroyed
}

public static class Go
{
    private static readonly List<AbstractGoTween> _tweens = new List<AbstractGoTween>();
    private static GoKitRunner _runner;

    public static GoTween to(object target, float duration, GoTweenConfig config)
    {
        var tween = new GoTween(target, duration, config);
        addTween(tween);
        return tween;
    }

    public static void addTween(AbstractGoTween tween)
    {
        if (_runner == null)
        {
            var go = new GameObject("GoKit");
            UnityEngine.Object.DontDestroyOnLoad(go);
            _runner = go.AddComponent<GoKitRunner>();
        }
        if (!_tweens.Contains(tween))
            _tweens.Add(tween);
    }

    public static bool removeTween(AbstractGoTween tween)
    {
        if (tween == null || !_tweens.Remove(tween))
            return false;
        tween.state = GoTweenState.Destroyed;
        return true;
    }

    internal static void update(float deltaTime)
    {
        foreach (var tween in _tweens.ToArray())
        {
            if (!tween.isValid())
                removeTween(tween);
            else if (tween.state == GoTweenState.Running)
                tween.goTo(tween.totalElapsedTime + deltaTime);
            if (tween.state == GoTweenState.Complete && tween.autoRemoveOnComplete)
                removeTween(tween);
        }
    }
}

public static class GoKitTweenExtensions
{
    public static GoTween scaleTo(this Transform self, float duration, Vector3 endValue, bool isRelative = false)
    {
        return Go.to(self, duration, new GoTweenConfig().scale(endValue, isRelative));
    }
}

internal class GoKitRunner : MonoBehaviour
{
    private void Update()
    {
        // In this stub every tween advances in Update by scaled time; in GoKit a tween's config
        // can pick LateUpdate, FixedUpdate or time-scale-independent updates instead.
        Go.update(Time.deltaTime);
    }
}

public abstract class AbstractGoTween
{
    private Action<AbstractGoTween> _onComplete;
    private Action<AbstractGoTween> _onIterationStart;
    private int _iteration = -1;

    public GoTweenState state { get; internal set; }
    public float duration { get; protected set; }
    public float totalElapsedTime { get; private set; }
    public bool autoRemoveOnComplete { get; set; } = true;
    protected int iterations = 1;

    public float totalDuration
    {
        get { return iterations < 0 ? float.PositiveInfinity : duration * iterations; }
    }

    public void play()
    {
        state = GoTweenState.Running;
    }

    public void playForward()
    {
        play();
    }

    public void pause()
    {
        state = GoTweenState.Paused;
    }

    public void setOnCompleteHandler(Action<AbstractGoTween> onComplete)
    {
        _onComplete = onComplete;
    }

    public void setonIterationStartHandler(Action<AbstractGoTween> onIterationStart)
    {
        _onIterationStart = onIterationStart;
    }

    public virtual bool isValid()
    {
        return true;
    }

    // Moves the tween to the given time since its start and completes it when the time reaches its end.
    internal void goTo(float time)
    {
        time = Mathf.Min(Mathf.Max(time, 0f), totalDuration);
        totalElapsedTime = time;
        if (_iteration != iterationOf(time))
        {
            _iteration = iterationOf(time);
            if (_onIterationStart != null)
                _onIterationStart(this);
        }
        apply(time);
        if (time >= totalDuration && state != GoTweenState.Complete)
        {
            state = GoTweenState.Complete;
            if (_onComplete != null)
                _onComplete(this);
        }
    }

    protected int iterationOf(float time)
    {
        return duration > 0f ? Mathf.Min((int)(time / duration), Mathf.Max(iterations - 1, 0)) : 0;
    }

    protected abstract void apply(float time);
}

public class GoTween : AbstractGoTween
{
    private readonly object _target;
    private readonly GoTweenConfig _config;
    private List<Action<float>> _properties;

    public GoTween(object target, float duration, GoTweenConfig config, Action<AbstractGoTween> onComplete = null)
    {
        _target = target;
        _config = config;
        this.duration = duration;
        iterations = config.iterations;
        if (config.onCompleteAction != null)
            setOnCompleteHandler(config.onCompleteAction);
        if (onComplete != null)
            setOnCompleteHandler(onComplete);
    }

    public override bool isValid()
    {
        var unityObject = _target as UnityEngine.Object;
        return !ReferenceEquals(unityObject, null) ? unityObject != null : _target != null;
    }

    protected override void apply(float time)
    {
        if (_properties == null)
            _properties = _config.properties.ConvertAll(prepare => prepare(_target));
        var local = time - iterationOf(time) * duration;
        if (_config.loopType == GoLoopType.PingPong && iterationOf(time) % 2 == 1)
            local = duration - local;
        var eased = GoTweenConfig.ease(_config.easeType, duration > 0f ? local / duration : 1f);
        foreach (var property in _properties)
            property(eased);
    }
}

public class GoTweenChain : AbstractGoTween
{
    private class Item
    {
        public float start;
        public float length;
        public AbstractGoTween tween;
        public bool done;
    }

    private readonly List<Item> _items = new List<Item>();

    public GoTweenChain()
    {
        state = GoTweenState.Paused;
        Go.addTween(this);
    }

    public GoTweenChain append(AbstractGoTween tween)
    {
        return add(tween.totalDuration, tween);
    }

    public GoTweenChain appendDelay(float delay)
    {
        return add(delay, null);
    }

    private GoTweenChain add(float length, AbstractGoTween tween)
    {
        _items.Add(new Item { start = duration, length = length, tween = tween });
        duration += length;
        return this;
    }

    public override bool isValid()
    {
        return _items.TrueForAll(item => item.tween == null || item.tween.isValid());
    }

    protected override void apply(float time)
    {
        foreach (var item in _items)
        {
            if (item.done || time < item.start)
                continue;
            if (item.tween != null)
                item.tween.goTo(time - item.start);
            item.done = time >= item.start + item.length;
        }
    }
}

public class GoTweenConfig
{
    internal readonly List<Func<object, Action<float>>> properties = new List<Func<object, Action<float>>>();
    internal GoEaseType easeType = GoEaseType.Linear;
    internal int iterations = 1;
    internal GoLoopType loopType = GoLoopType.RestartFromBeginning;
    internal Action<AbstractGoTween> onCompleteAction;

    public GoTweenConfig position(Vector3 endValue, bool isRelative = false)
    {
        return property("position", endValue, isRelative);
    }

    public GoTweenConfig localPosition(Vector3 endValue, bool isRelative = false)
    {
        return property("localPosition", endValue, isRelative);
    }

    public GoTweenConfig scale(Vector3 endValue, bool isRelative = false)
    {
        return property("localScale", endValue, isRelative);
    }

    public GoTweenConfig scale(float endValue, bool isRelative = false)
    {
        return scale(new Vector3(endValue, endValue, endValue), isRelative);
    }

    public GoTweenConfig rotation(Quaternion endValue, bool isRelative = false)
    {
        return property("rotation", endValue, isRelative);
    }

    public GoTweenConfig localRotation(Quaternion endValue, bool isRelative = false)
    {
        return property("localRotation", endValue, isRelative);
    }

    public GoTweenConfig localEulerAngles(Vector3 endValue, bool isRelative = false)
    {
        return property("localEulerAngles", endValue, isRelative);
    }

    public GoTweenConfig positionPath(GoSpline path, bool isRelative = false)
    {
        return pathProperty("position", path, isRelative);
    }

    public GoTweenConfig scalePath(GoSpline path, bool isRelative = false)
    {
        return pathProperty("localScale", path, isRelative);
    }

    // Shakes the position around its start by up to the magnitude, fading out, every frameMod-th frame; ends where it began.
    public GoTweenConfig shake(Vector3 shakeMagnitude, GoShakeType shakeType = GoShakeType.Position, int frameMod = 1, bool useLocalProperties = false)
    {
        var name = useLocalProperties ? "localPosition" : "position";
        properties.Add(target =>
        {
            var transform = (Transform)target;
            var start = (Vector3)get(transform, name);
            return t =>
            {
                if (t < 1f && Time.frameCount % Mathf.Max(frameMod, 1) != 0)
                    return;
                var m = shakeMagnitude * (1f - t);
                set(transform, name, start + new Vector3(UnityEngine.Random.Range(-m.x, m.x), UnityEngine.Random.Range(-m.y, m.y), UnityEngine.Random.Range(-m.z, m.z)));
            };
        });
        return this;
    }

    // Tweens the named colour of the material on the target's renderer (or of a material target).
    public GoTweenConfig materialColor(Color endValue, string propertyName = "_Color", bool isRelative = false)
    {
        properties.Add(target =>
        {
            var material = target as Material ?? (target is Component c ? c.GetComponent<Renderer>() : ((GameObject)target).GetComponent<Renderer>()).material;
            var start = material.GetColor(propertyName);
            var end = isRelative ? start + endValue : endValue;
            return t => material.SetColor(propertyName, start + (end - start) * t);
        });
        return this;
    }

    public GoTweenConfig setEaseType(GoEaseType easeType)
    {
        this.easeType = easeType;
        return this;
    }

    public GoTweenConfig setIterations(int iterations, GoLoopType loopType)
    {
        this.iterations = iterations;
        this.loopType = loopType;
        return this;
    }

    public GoTweenConfig onComplete(Action<AbstractGoTween> onComplete)
    {
        onCompleteAction = onComplete;
        return this;
    }

    // A property tween by reflection: reads the named member's start value when the tween starts and interpolates it to the end value.
    private GoTweenConfig property(string name, object endValue, bool isRelative)
    {
        properties.Add(target =>
        {
            var start = get(target, name);
            object end = endValue;
            if (isRelative)
                end = start is Quaternion q ? (object)(q * (Quaternion)endValue) : (Vector3)start + (Vector3)endValue;
            return t => set(target, name, start is Quaternion from
                ? (object)Quaternion.Slerp(from, (Quaternion)end, t)
                : (Vector3)start + ((Vector3)end - (Vector3)start) * t);
        });
        return this;
    }

    private GoTweenConfig pathProperty(string name, GoSpline path, bool isRelative)
    {
        properties.Add(target =>
        {
            var origin = isRelative ? (Vector3)get(target, name) : Vector3.zero;
            return t => set(target, name, origin + path.getPointOnPath(t));
        });
        return this;
    }

    private static object get(object target, string name)
    {
        return target.GetType().GetProperty(name).GetValue(target);
    }

    private static void set(object target, string name, object value)
    {
        target.GetType().GetProperty(name).SetValue(target, value);
    }

    internal static float ease(GoEaseType type, float t)
    {
        switch (type)
        {
            case GoEaseType.QuadIn: return t * t;
            case GoEaseType.QuadOut: return t * (2f - t);
            case GoEaseType.SineOut: return Mathf.Sin(t * Mathf.PI * 0.5f);
            case GoEaseType.SineInOut: return -0.5f * (Mathf.Cos(Mathf.PI * t) - 1f);
            default: return t;
        }
    }
}

// A path through nodes: straight segments, or a Catmull-Rom curve through every node; walked at even speed along its chords.
public class GoSpline
{
    public List<Vector3> nodes;
    private readonly bool _straight;

    public GoSpline(IEnumerable<Vector3> nodes, bool useStraightLines = false)
    {
        this.nodes = new List<Vector3>(nodes);
        _straight = useStraightLines || this.nodes.Count < 3;
    }

    // Loads the nodes from StreamingAssets/<name>.asset, GoKit's path file: little-endian float x, y, z per node.
    public GoSpline(string pathAssetName, bool useStraightLines = false) : this(load(pathAssetName), useStraightLines)
    {
    }

    private static List<Vector3> load(string name)
    {
        var bytes = File.ReadAllBytes(Path.Combine(Application.streamingAssetsPath, name.EndsWith(".asset") ? name : name + ".asset"));
        var result = new List<Vector3>();
        for (var i = 0; i + 12 <= bytes.Length; i += 12)
            result.Add(new Vector3(BitConverter.ToSingle(bytes, i), BitConverter.ToSingle(bytes, i + 4), BitConverter.ToSingle(bytes, i + 8)));
        return result;
    }

    public Vector3 getPointOnPath(float t)
    {
        if (nodes.Count < 2)
            return nodes.Count == 1 ? nodes[0] : Vector3.zero;
        var total = 0f;
        for (var i = 1; i < nodes.Count; i++)
            total += (nodes[i] - nodes[i - 1]).magnitude;
        var distance = Mathf.Min(Mathf.Max(t, 0f), 1f) * total;
        var segment = 1;
        for (; segment < nodes.Count - 1; segment++)
        {
            var length = (nodes[segment] - nodes[segment - 1]).magnitude;
            if (distance <= length)
                break;
            distance -= length;
        }
        var chord = (nodes[segment] - nodes[segment - 1]).magnitude;
        var u = chord > 0f ? Mathf.Min(distance / chord, 1f) : 1f;
        Vector3 p1 = nodes[segment - 1], p2 = nodes[segment];
        if (_straight)
            return p1 + (p2 - p1) * u;
        var p0 = segment > 1 ? nodes[segment - 2] : p1;
        var p3 = segment < nodes.Count - 1 ? nodes[segment + 1] : p2;
        return 0.5f * (2f * p1 + (p2 - p0) * u + (2f * p0 - 5f * p1 + 4f * p2 - p3) * (u * u) + (3f * p1 - p0 - 3f * p2 + p3) * (u * u * u));
    }
}
