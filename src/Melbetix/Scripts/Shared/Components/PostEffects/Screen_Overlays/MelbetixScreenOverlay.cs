using UnityEngine;

public class MelbetixScreenOverlay : MonoBehaviour
{
	public enum OverlayType
	{
		FadeOverlay,
		LoadingScreenOverlay,
		Other,
	}
	
	[SerializeField]
	private Material _overlayMaterial = null;
	private bool _materialDuped = false;
	[SerializeField]
	private OverlayType _overlayType = OverlayType.FadeOverlay;

	public Material OverlayMaterial
	{
		get
		{
			EnsureInstancedMaterial();
			
			return _overlayMaterial;
		}
		
		set
		{
			if (value == null)
			{
				_overlayMaterial = null;
			}
			else if(_overlayMaterial == null || _overlayMaterial.name != value.name || _overlayMaterial.shader != value.shader)
			{
				_overlayMaterial = new Material(value);
			}
		}
	}
	
	public OverlayType TypeOfOverlay
	{
		get
		{
			return _overlayType;
		}
		set
		{
			_overlayType = value;
		}
	}
	
	//this is setting default values for the uniforms, read and set actual values upon render
	//unity will attempt to check these and set default values if "overlay.EnableKeyword()" is active
	public float OverlayIntensity = 1.0f;
    public Color OverlayColor = Color.black; // red shader has its own value
    public int Order = -1;

	private void EnsureInstancedMaterial()
	{
		if (_materialDuped == true)
		{
			return;
		}
		
		_materialDuped = true;

		if (_overlayMaterial != null)
		{
			_overlayMaterial = new Material(_overlayMaterial);
		}
	}

    private PostProcessingOrderHook _hook;
    private bool _started;
	
	void Start()
	{
        _started = true;
        _hook = PostProcessingOrderController.Hook(this, InternalRenderImage, Order);
	}

    void OnPreRender()
    {
        _hook.PreRender();
    }
    void OnRenderImage(RenderTexture source, RenderTexture destination)
    {
        if (_started == false) return;
        _hook.TriggerRender(source, destination);
    }

    void InternalRenderImage( RenderTexture source, RenderTexture destination)
	{
        if (_started == false) return;

		if(OverlayMaterial != null)
		{
			//mats should have settable default values if no params are set here
			if(OverlayMaterial.HasProperty("_OverlayIntensity"))
			{
				OverlayMaterial.SetFloat("_OverlayIntensity",OverlayIntensity);
			}
			if(OverlayMaterial.HasProperty("_OverlayColor"))
			{
				OverlayMaterial.SetColor("_OverlayColor",OverlayColor);
			}
            if(OverlayMaterial.HasProperty("_OverlaySource"))
			{
                OverlayMaterial.SetTexture("_OverlaySource", source);
			}
			
			Graphics.Blit(source, destination, OverlayMaterial);
		}
	}
}
