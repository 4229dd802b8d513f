/**
 * UIDevControls.cs
 *
 * Component for handling the dev UI in game
 */
using System;
using System.Collections;
using System.Collections.Generic;
using Melbetix.SuperLucky.Global;
using Melbetix.SuperLucky.Input;
using Melbetix.Unity;
using Melbetix.Unity.Debug;
using Melbetix.SuperLucky.Camera;
using UnityEngine;

public class UIDevControls : MonoBehaviour
{
    #region Static
    /// <summary>
    /// Holds the only instance made by Initialize; it stays null while the enableDevControls config
    /// flag is unset.
    /// </summary>
    private static UIDevControls _instance;

    public static void Initialize()
    {
        try
        {
            // The null check means repeated calls create no second object. Exceptions are logged
            // here and not rethrown.
            if (Melbetix.Unity.Config.ConfigUtility.IsBoolSet("enableDevControls") && _instance == null)
            {
                _instance = new GameObject("_UIDevControls").AddComponent<UIDevControls>();
                _instance.gameObject.layer = LayerMask.NameToLayer("UI");
            }
        }
        catch (Exception ex)
        {
            DebugMelbetix.LogException(ex);
        }
    }
    #endregion

    #region Variables
    private const float _repeatInterval 		= 0.1f;

    private Vector2 	_rightInput;

	private bool		_visible = false;

	private float 		_lastPress = 0;

	private RenderTexture _renderTexture;
	private ShadowText _displayText;
	private Vector3 _displayTextOffset = new Vector3(0, 0, 8);

	private List<MelbetixScreenOverlay> _overlays = new List<MelbetixScreenOverlay>();
    #endregion
	
	#region Methods
	
    private void EnsureRenderTexture()
    {
        if (_renderTexture == null)
        {
            // Half the screen width in VR camera mode, for example 2560 becomes 1280, otherwise
            // full width; the depth buffer is 16 bits.
            _renderTexture = new RenderTexture(GameConfiguration.InVrCameraMode() ? Screen.width / 2 : Screen.width, Screen.height, 16);

            Shader overlayShader = Shader.Find("Custom/ScreenAdditiveTextureOverlay");
            if (overlayShader == null)
            {
                DebugMelbetix.LogError("Failed for find AdditiveTextureOverlay Shader");
                return;
            }
            Material overlayMaterial = new Material(overlayShader);
            overlayMaterial.SetTexture("_Texture", _renderTexture);

            //Clear the render texture so in the scene where there is no text, we don't let any text go to the eyes!
            RenderTexture oldActive = RenderTexture.active;
            // The active target is switched only for the clear and then restored, so later
            // rendering still goes to the previous target.
            RenderTexture.active = _renderTexture;
            GL.Clear(true, true, Color.black);
            RenderTexture.active = oldActive;

            //SetupOverlay on every camera in the eyes and the center eye
            var cam = Camera.main;
            Camera[] cameras = null;
            // With a parent, cameras are gathered from the parent's whole subtree, siblings of the
            // main camera included. Without one, they come from the main camera and its children.
            if (cam.transform.parent != null)
            {
                cameras = cam.transform.parent.GetComponentsInChildren<Camera>();
            }
            else
            {
                cameras = cam.GetComponentsInChildren<Camera>();
            }
            foreach (Camera camera in cameras)
            {
                //Avoid to setup the parent...
                if (camera.transform != cam.transform.parent)
                {
                    SetupOverlay(camera.transform, overlayMaterial);
                }
            }
        }
    }
	
	IEnumerator InitializeWhenWeHaveACamera()
	{
		// Polls once per frame until CameraMotor and an active main camera exist, because
		// EnsureRenderTexture dereferences Camera.main.
		while (CameraMotor.Instance == null || Camera.main == null || !Camera.main.gameObject.activeInHierarchy)
        {
			yield return null;
        }

		if(GameConfiguration.InVrCameraMode())
        {
			EnsureRenderTexture();
		}
	}

	private void SetupOverlay(Transform target, Material overlayMaterial)
    {
		// Each call adds a new overlay component to the target and records it in _overlays.
		var overlay = target.gameObject.AddComponent<MelbetixScreenOverlay>();
		overlay.TypeOfOverlay = MelbetixScreenOverlay.OverlayType.Other;
		overlay.OverlayMaterial = overlayMaterial;
		overlay.OverlayColor = Color.white;
		overlay.OverlayIntensity = 1;
		overlay.Order = -10;

		_overlays.Add(overlay);
	}

	void Start()
	{
		// Keeps this object across scene loads; the camera wait is started only once, from here.
		DontDestroyOnLoad(gameObject);

		StartCoroutine(InitializeWhenWeHaveACamera());
	}
	#endregion
}
