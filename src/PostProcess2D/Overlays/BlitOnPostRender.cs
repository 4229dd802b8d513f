/*
 * After this camera renders into its target texture, runs that image through an overlay material
 * and writes the result back.
 */
using UnityEngine;

public class BlitOnPostRender : MonoBehaviour
{
    public Material OverlayMaterial;
    public string TextureSource = "_OverlaySource";

    private Camera _camera;
    private RenderTexture _tex;
    private RenderTexture _dupe;

	void Start ()
    {
        _camera = GetComponent<Camera>();
        _tex = _camera.targetTexture;
        _dupe = new RenderTexture(_tex.width, _tex.height, 0);

        // Works on a copy, so SetTexture does not alter the shared material asset.
        OverlayMaterial = new Material(OverlayMaterial);
	}

    void OnPostRender()
    {

        if (_tex == null)
            return;

        if(OverlayMaterial == null)
            return;

        OverlayMaterial.SetTexture(TextureSource, _tex);

        Graphics.Blit(_tex, _dupe, OverlayMaterial);
        // Blitting through the intermediate avoids reading and writing the same texture at once.
        Graphics.Blit(_dupe, _tex);
    }
}
