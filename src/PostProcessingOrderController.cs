/*
 * Groups image-effect callbacks into one list per GameObject, kept sorted by Order, and lets
 * whichever hook of that list the engine calls first in a frame run every live, enabled entry in
 * turn. Hook registers a callback and returns its handle. PreRender clears the frame stamps of the
 * whole list. TriggerRender passes the image through the callbacks via temporary textures, from
 * source to destination, and stamps each callback with the frame count.
 */
using System;
using System.Collections.Generic;
using UnityEngine;

/// <summary>
/// Runs the image effects of one camera in their Order, whatever order the engine calls them in:
/// the first hook triggered in a frame renders the whole chain, the others pass.
/// </summary>
public static class PostProcessingOrderController
{
    /// <summary>
    /// Keyed by the owner's GameObject, so all hooks on one object share a list, and each hook
    /// holds a reference to that same list.
    /// </summary>
    private static readonly Dictionary<GameObject, List<PostProcessingOrderHook>> _chains = new Dictionary<GameObject, List<PostProcessingOrderHook>>();

    public static PostProcessingOrderHook Hook(Component owner, Action<RenderTexture, RenderTexture> render, int order)
    {
        List<PostProcessingOrderHook> chain;
        if (!_chains.TryGetValue(owner.gameObject, out chain))
        {
            chain = new List<PostProcessingOrderHook>();
            _chains[owner.gameObject] = chain;
        }
        // Destroyed owners leave a list only here, when another hook is registered on the same
        // GameObject.
        chain.RemoveAll(h => h.Owner == null);
        PostProcessingOrderHook hook = new PostProcessingOrderHook(owner, render, order, chain);
        chain.Add(hook);
        // List.Sort is not stable, so hooks with equal Order may run in either order.
        chain.Sort((a, b) => a.Order.CompareTo(b.Order));
        return hook;
    }
}

public class PostProcessingOrderHook
{
    private readonly Action<RenderTexture, RenderTexture> _render;
    private readonly List<PostProcessingOrderHook> _chain;
    /// <summary>
    /// -1 means cleared; otherwise it is the Time.frameCount in which the chain last ran through
    /// this hook.
    /// </summary>
    private int _renderedFrame = -1;

    public Component Owner { get; private set; }
    public int Order { get; private set; }

    public PostProcessingOrderHook(Component owner, Action<RenderTexture, RenderTexture> render, int order, List<PostProcessingOrderHook> chain)
    {
        Owner = owner;
        _render = render;
        Order = order;
        _chain = chain;
    }

    /// <summary>Marks the start of a camera frame: the chain may render again.</summary>
    public void PreRender()
    {
        // Every hook is reset, not only this one, because any of them may be the first one called
        // next.
        for (int i = 0; i < _chain.Count; i++)
            _chain[i]._renderedFrame = -1;
    }

    public void TriggerRender(RenderTexture source, RenderTexture destination)
    {
        // Returns when an earlier hook already ran the chain in this frame and no PreRender has
        // cleared the stamp since.
        if (_renderedFrame == Time.frameCount)
            return;
        // Destroyed owners are skipped; a Behaviour owner must be active and enabled, while any
        // other kind of component always counts.
        List<PostProcessingOrderHook> active = _chain.FindAll(h => h.Owner != null && (!(h.Owner is Behaviour) || ((Behaviour)h.Owner).isActiveAndEnabled));
        RenderTexture current = source;
        for (int i = 0; i < active.Count; i++)
        {
            active[i]._renderedFrame = Time.frameCount;
            // Only the last active hook writes to destination. With three active hooks: A renders
            // source to T1, B renders T1 to T2 and then T1 is released, C renders T2 to
            // destination and then T2 is released. With no active hook, nothing is written to
            // destination.
            RenderTexture target = i == active.Count - 1 ? destination : RenderTexture.GetTemporary(source.width, source.height);
            active[i]._render(current, target);
            if (current != source)
                RenderTexture.ReleaseTemporary(current);
            current = target;
        }
    }
}
