using System.Collections.Generic;
using TMPro;
using UnityEngine;

// Gives the renderers and texts below it their own material copies, so a colour set here changes only this element.
public class InstancedMaterials : MonoBehaviour
{
    private List<Material> _materials;

    public void SetColor(string property, Color color, bool forceInitialize = false)
    {
        if (_materials == null || forceInitialize)
        {
            _materials = new List<Material>();
            foreach (Renderer r in GetComponentsInChildren<Renderer>(true))
            {
                _materials.AddRange(r.materials);
            }
            foreach (TMP_Text t in GetComponentsInChildren<TMP_Text>(true))
            {
                _materials.Add(t.fontMaterial);
            }
        }
        foreach (Material m in _materials)
        {
            m.SetColor(property, color);
        }
    }
}
