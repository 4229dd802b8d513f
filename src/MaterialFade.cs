/*
 * Swaps one renderer's shared material for an override and back, and pushes a scene-wide fade
 * colour and amount both to shader globals and to a static list of linked IFade objects. Apply
 * keeps the material it replaces so that Revert can restore it. SetGlobalFade prunes linked
 * entries whose target has been destroyed.
 */
using System.Collections.Generic;
using UnityEngine;

/// <summary>
/// Swaps a renderer's material for a fade material while applied; the global fade colour and amount
/// go to the fade shaders and to every linked <see cref="IFade"/> (fog, skybox).
/// </summary>
public class MaterialFade : MonoBehaviour
{
    public interface IFade
    {
        Object Target { get; }
        void Fade(Color fadeColor, float ratio);
    }

    /// <summary>
    /// Shared by all instances and kept across scenes; an entry stays until it is unlinked or
    /// pruned.
    /// </summary>
    private static readonly List<IFade> _linked = new List<IFade>();

    public Material MaterialOverride;
    private Material _original;

    public bool Applied { get; private set; }

    public static Color GlobalFadeColor { get; private set; }
    public static float GlobalFadeAmount { get; private set; }

    public void Apply()
    {
        Renderer r = GetComponent<Renderer>();
        if (r == null || MaterialOverride == null)
            return;
        _original = r.sharedMaterial;
        r.sharedMaterial = MaterialOverride;
        Applied = true;
    }

    public void Revert()
    {
        Renderer r = GetComponent<Renderer>();
        if (r != null && Applied)
            r.sharedMaterial = _original;
        Applied = false;
    }

    public static void Link(IFade fade)
    {
        if (!_linked.Contains(fade))
            _linked.Add(fade);
    }

    public static void Unlink(IFade fade)
    {
        _linked.Remove(fade);
    }

    public static void SetGlobalFade(Color fadeColor, float ratio)
    {
        GlobalFadeColor = fadeColor;
        GlobalFadeAmount = ratio;
        Shader.SetGlobalColor("_GlobalFadeColor", fadeColor);
        Shader.SetGlobalFloat("_GlobalFadeAmount", ratio);
        // Walking backwards lets RemoveAt drop an entry without skipping the next one; a destroyed
        // Unity target compares equal to null.
        for (int i = _linked.Count - 1; i >= 0; i--)
        {
            if (_linked[i] == null || _linked[i].Target == null)
                _linked.RemoveAt(i);
            else
                _linked[i].Fade(fadeColor, ratio);
        }
    }
}
