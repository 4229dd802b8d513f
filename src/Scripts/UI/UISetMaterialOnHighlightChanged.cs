/*
 * Holds a renderer and the materials for its highlighted and plain states.
 */
using UnityEngine;

public class UISetMaterialOnHighlightChanged : Element
{
    public Renderer TargetRenderer;
    public Material HighlightedMaterial;
    public Material NotHighlightedMaterial;

    private bool _started = false;
}
