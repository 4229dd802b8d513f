/*
 * Applies a full-screen overlay material to the camera image and feeds it named float, vector and
 * color shader properties from three inspector lists. Start clones the assigned material so that
 * property writes reach only this copy. OnRenderImage binds the source image as "_OverlaySource",
 * pushes the lists only while Dirty is set, and then blits through the material. Code that edits
 * the lists must set Dirty again for the edits to reach the material.
 */
using System.Collections.Generic;
using Melbetix.Unity.Debug;
using UnityEngine;
using UnityEngine.Rendering;
using Melbetix.Unity.Extensions;
using Melbetix;
using Melbetix.Unity;
using Melbetix.Unity.Audio;

public class MelbetixPostProcessEffect : MonoBehaviour
{
    /// <summary>
    /// In the subclasses below, Key is the shader property name and Value is the value written to
    /// that property.
    /// </summary>
    public class KVP<K,V>
    {
        public K Key;
        public V Value;
    }
    
    [System.Serializable]
    public class SingleKVP : KVP<string, float>
    {
        
    }

    [System.Serializable] 
    public class VectorKVP : KVP<string, Vector4>
    {
       
    }

    [System.Serializable]
    public class ColorKVP : KVP<string, Color>
    {
        
    }
    
    public Material OverlayMaterial;

    public List<SingleKVP> Singles = new List<SingleKVP>();
    public List<VectorKVP> Vectors = new List<VectorKVP>();
    public List<ColorKVP> Colors = new List<ColorKVP>();
    
    /// <summary>
    /// Starts true, so the first rendered frame pushes every list entry to the material.
    /// </summary>
    public bool Dirty = true;

    void Start()
    {
        if (OverlayMaterial != null)
        {
            OverlayMaterial = new Material(OverlayMaterial);
        }
    }

    void OnRenderImage(RenderTexture source, RenderTexture destination)
    {
        OverlayMaterial.SetTexture("_OverlaySource", source);

        if (Dirty)
        {
            // Cleared before the writes, so each later change to the lists needs a fresh Dirty =
            // true to take effect.
            Dirty = false;
            foreach (var singleKvp in Singles)
            {
                OverlayMaterial.SetFloat(singleKvp.Key, singleKvp.Value);
            }
            foreach (var vectorKvp in Vectors)
            {
                OverlayMaterial.SetVector(vectorKvp.Key, vectorKvp.Value);
            }
            foreach (var colorKvp in Colors)
            {
                OverlayMaterial.SetColor(colorKvp.Key, colorKvp.Value);
            }
        }

        Graphics.Blit(source, destination, OverlayMaterial);
    }
}
