using UnityEngine;
using System.Collections.Generic;
using Melbetix.Unity.Debug;

// We create material instances in the level components as we need them.
// We don't want to make an infinite number of material instances for our cloned level components, so we track them with this MaterialLookup.
public class MaterialLookup : BasicSingleton<MaterialLookup>
{
    Dictionary<string, Material> _materials = new Dictionary<string, Material>();

    public void SetMaterialInstance(string materialName, Material mat)
    {
        _materials[materialName] = mat;
    }
    
    public Material GetMaterialInstance(string materialName)
    {
        Material mat;
        _materials.TryGetValue(materialName, out mat);
        return mat;
    }

    // expects the sharedMaterial to have a name
    public bool GetOrCreateMaterial(string materialSuffix, ref Material sharedMaterial)
    {
        var materialName = string.Format("{0}.{1}", sharedMaterial.name, materialSuffix);
        Material mat;
        if (_materials.TryGetValue(materialName, out mat))
        {
            sharedMaterial = mat;
            return true;
        }

        sharedMaterial = new Material(sharedMaterial);
        SetMaterialInstance(materialName, sharedMaterial);
        return false;
    }

    public void GetOrCreateMaterial(string materialSuffix, Renderer existingRenderer)
    {
        Material mat = existingRenderer.sharedMaterial;
        GetOrCreateMaterial(materialSuffix, ref mat);
        existingRenderer.sharedMaterial = mat;
    }
}
