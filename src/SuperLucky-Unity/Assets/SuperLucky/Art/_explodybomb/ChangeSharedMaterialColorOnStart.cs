/*
 * At Start, gives one material slot of this renderer a random color between Color1 and Color2.
 * Unless onlyThisObject is set, the shared material's original color is restored on disable.
 */
using UnityEngine;

[RequireComponent(typeof(Renderer))]
public class ChangeSharedMaterialColorOnStart : MonoBehaviour
{
    public string ColorProperty = "_Color";
    public Color Color1 = Color.white;
    public Color Color2 = Color.black;
    public int materialElementNumber;
    public bool onlyThisObject;
    Color startColor = Color.white;

    Renderer renderer;
    Material mat;

    void Start()
    {
        this.renderer = GetComponent<Renderer>();

        if (onlyThisObject)
        {
            // Reading materials gives the renderer its own copies, so the later writes through
            // sharedMaterials reach only this object.
            this.mat = this.renderer.materials[materialElementNumber];
        }
        else
        {
            this.mat = this.renderer.sharedMaterials[materialElementNumber];
        }

        if (this.renderer != null && this.mat != null)
        {
            startColor = this.renderer.sharedMaterials[materialElementNumber].GetColor(ColorProperty);
            // Random.value picks the blend point between 0 and 1.
            this.renderer.sharedMaterials[materialElementNumber].SetColor(ColorProperty, Color.Lerp(Color1, Color2, Random.value));
        }
    }

    void OnDisable()
    {
        if (this.renderer != null && this.mat != null && !onlyThisObject)
        {
            this.renderer.sharedMaterials[materialElementNumber].SetColor(ColorProperty, startColor);
        }
    }
}
