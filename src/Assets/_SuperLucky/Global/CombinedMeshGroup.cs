/*
 * Keeps the MeshRenderer on this object bound to a stored lightmap index and switches a list of
 * other renderers on or off together. Start reapplies the stored index, and SetLightmapIndex
 * stores a new one and applies it at once.
 */
using System.Collections.Generic;
using UnityEngine;

/// <summary>
/// Combined mesh Group stores meshes that should be combined at the level file.
/// </summary>
[ExecuteInEditMode]
public class CombinedMeshGroup : MonoBehaviour
{

    public List<Renderer> OldRenderers;
    public int LightmapIndex;

    [ExecuteInEditMode]
    public void Start()
    {
        var meshRenderer = this.GetComponent<MeshRenderer>();
        if (meshRenderer != null)
        {
            meshRenderer.lightmapIndex = LightmapIndex;
        }
    }

    public void SetLightmapIndex(int index)
    {
        LightmapIndex = index;
        var meshRenderer = this.GetComponent<MeshRenderer>();
        if (meshRenderer != null)
        {
            meshRenderer.lightmapIndex = LightmapIndex;
        }
    }

    /// <summary>
    /// Null entries and destroyed renderers are skipped, so stale references in OldRenderers are
    /// tolerated.
    /// </summary>
    public void EnableOldRenderers(bool enable)
    {
        foreach (var renderer in OldRenderers)
        {
            if (renderer != null)
            {
                renderer.enabled = enable;
            }
        }
    }
    
}
