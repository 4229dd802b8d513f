using Melbetix.SuperLucky.Global;
using Melbetix.Unity.Audio;
using Melbetix.Unity.Config;
using Melbetix.Unity.Debug;
using Melbetix.Unity.Utility;
using UnityEngine;
using UnityEngine.VR;
using UnityStandardAssets.ImageEffects;

namespace Melbetix.SuperLucky.Camera
{
	using Game = global::Game;
	[RequireComponent(typeof(CameraSimulator))]
	public class CameraManager : MonoBehaviour
	{
		public static CameraManager Instance { get; private set; }

		[SerializeField]
		[Tooltip("Camera game object to use for VR.")]
		private GameObject _vrCamera;
		public GameObject VRCamera { get { return _vrCamera; } }

		[SerializeField]
		[Tooltip("Camera game object to use for flat screen.")]
		private GameObject _flatScreenCamera;
		public GameObject FlatScreenCamera { get { return _flatScreenCamera; } }

		[SerializeField]
		[Tooltip("Listener game object to use for flat screen.")]
		private GameObject _flatScreenListener;


		[SerializeField]
		private FramingCamera _flatScreenCameraMotor;

		[SerializeField]
		private CurveTrackingCamera _vrCameraMotor;

		public bool CameraEnabled = true;

		// Components
		private CameraSimulator _cameraSimulator;

		private GameObject _cameraChild;

		private FlatScreenCameraSettings _previousFlatScreenSimulationSettings;
		private FlatScreenCameraSettings _nextFlatScreenSimulationSettings;

		public FlatScreenCameraSettings DefaultFlatScreenCameraSettings;

        public VrCameraSettings DefaultVrScreenCameraSettings;

        public bool ShouldUseTempBlit { get { return false; } }

		private RenderTexture _tempBlitBuffer;

		/// <summary>
		/// Set if we want to remove the camera GameObject from the scene graph. This causes problems for some Melbetix Audio Module handling.
		/// </summary>
		public static bool SetAsDoNotDestroy = false;

		private void Awake()
		{
			if (Instance != null)
			{
				DebugMelbetix.LogError("Tried to set new CameraManager.Instance when one already exists", this);
				DebugMelbetix.LogError("This is the CameraManager.Instance", Instance);
				gameObject.SetActive(false);
				return;
			}
				
			// Disable camera game objects to avoid clash between existing VR and flatscreen cameras and listeners in the scene.
			// They'll get enabled in the correct one later.
			VRCamera.SetActive(false);
			FlatScreenCamera.SetActive(false);
			_flatScreenListener.SetActive(false);

			Game.EnsureSetup();

			// Set this GameObject to be not destroyed between scenes
			// using DontDestroyOnLoad, if requested.
			if (SetAsDoNotDestroy)
			{
				DontDestroyOnLoad(gameObject);
			}

			Instance = this;

			_cameraSimulator = GetComponent<CameraSimulator> ();

			// Added this check because if it comes through the boot scene first, the scene loader won't be active yet, so this won't work.
		    if (CameraMotor.Instance == null)
		    {
				EnableCamera();
			}

			GameConfiguration.OnAllScenesLoaded += OnAllScenesLoaded;
			GraphicsSettings.OnGraphicsSettingsApplied += ApplyCameraGraphicsSettings;
		}

		void Start()
		{
			ApplyCameraPlayerSettings();
			ApplyCameraGraphicsSettings();
		}

		private void OnDestroy()
		{
			GameConfiguration.OnAllScenesLoaded -= OnAllScenesLoaded;
			GraphicsSettings.OnGraphicsSettingsApplied -= ApplyCameraGraphicsSettings;

			if (_flatScreenListener != null)
			{
				Destroy(_flatScreenListener);
				_flatScreenListener = null;
			}
		}
		
		public void Simulate(FlatScreenCameraSettings oldZoneSettings, FlatScreenCameraSettings newZoneSettings)
		{
			_previousFlatScreenSimulationSettings = oldZoneSettings;
			_nextFlatScreenSimulationSettings = newZoneSettings;

			_cameraSimulator.BeginFlatScreenCameraSimulation(oldZoneSettings, newZoneSettings);
		}
		
		public void ForceCompleteBlend()
		{
			_cameraSimulator.ForceCompleteBlend();
		}

		public void EndSimulation()
		{
			_cameraSimulator.EndFlatScreenCameraSimulation();
			_flatScreenCameraMotor.SimulationEnded();
		}

		public CurveTrackingCamera GetVrCamera()
		{
			return this.GetComponent<CurveTrackingCamera>();
		}

		public VrCameraSettings GetVrCameraActiveSettings()
        {
            return _vrCameraMotor.VrCameraActiveSettings;
        }

		public FramingCamera GetFlatScreenCamera()
		{
			return this.GetComponent<FramingCamera>();
		}

		public GameObject GetCameraGameObject()
		{
			return _cameraChild;
		}

		public UnityEngine.Camera GetCameraComponent()
		{
			return _cameraChild.GetComponent<UnityEngine.Camera>();
		}

		public FlatScreenCameraSettings GetFlatscreenCameraActiveSettings()
		{
			return _flatScreenCameraMotor.FlatScreenCameraActiveSettings;
		}

		public void ApplyCameraPlayerSettings()
		{
			// For this to apply to VR mode, there's no per-platform way to invert yet for VR.
			// All VR platforms will assume a mix of platform and custom invert functionality.
			if (!GameConfiguration.InVrCameraMode())
			{
				FramingCamera framingCam = GetFlatScreenCamera();
				if (framingCam != null)
				{
					framingCam.IsOrbitInverted = PersistentSettings.Instance.HorizontalCameraInputInverted;
					framingCam.IsPitchInverted = PersistentSettings.Instance.VerticalCameraInputInverted;
					framingCam.ScreenShakeEnabled = PersistentSettings.Instance.ScreenShakeEnabled;
				}
			}
		}

		public void ApplyCameraGraphicsSettings()
		{
			UnityEngine.Camera mainCam = UnityEngine.Camera.main;
			if (mainCam == null)
			{
				return;
			}

			PostProcessOpaque tonemapper = mainCam.GetComponent<PostProcessOpaque>();
			if (tonemapper != null)
			{
				GraphicsSettings.SSAOQuality settingToUse = GraphicsSettings.SSAOQuality.High;

				if (GraphicsSettings.Instance != null)
					settingToUse = GraphicsSettings.Instance.AmbientOcclusionQuality;

                // Use the level's SSAO setting if it is not higher than the global one.
                if (GameConfiguration.Instance.ActiveLevelSettings != null && GameConfiguration.Instance.ActiveLevelSettings.SSAOQuality <= settingToUse)
                {
                    tonemapper.SetSSAOSetting(GameConfiguration.Instance.ActiveLevelSettings.SSAOQuality);
                }
                else
                {
                    tonemapper.SetSSAOSetting(settingToUse);
                }
			}

			UnityStandardAssets.ImageEffects.Antialiasing antiAliasing = mainCam.GetComponent<UnityStandardAssets.ImageEffects.Antialiasing>();
			if (antiAliasing != null)
			{
				antiAliasing.enabled = GraphicsSettings.Instance.Antialiasing == 0;
			}

            // Force wider aspect ratio than 16:9 (1.78f)
            mainCam.aspect = 5.3333335f;

            ReportGraphicsSettings();
		}

		public void ReportGraphicsSettings()
		{
		}

		private void OnAllScenesLoaded()
		{
			ApplyCameraGraphicsSettings();
		}

		private void EnableCamera()
		{
			Application.targetFrameRate = -1;

			// Setup cameras/listeners/render-to-VR-texture based on mode
			if (!GameConfiguration.InVrCameraMode())
			{
				VRSettings.enabled = false;
			}
			else
			{
				// Setup render scale
				float vrCameraScale = 1.0f;
				ConfigUtility.GetValue("vrCameraScale", ref vrCameraScale);
                VRSettings.renderScale = vrCameraScale;
			}

			if (GameConfiguration.CheckForCommandLineArg("-MaxResolution"))
			{
				Screen.SetResolution(3840, 2160, true); 
			}
			else if (GameConfiguration.CheckForCommandLineArg("-MinResolution"))
			{
				Screen.SetResolution(400, 300, false);
			}

			// Copy the motor in to the right mode. If the Camera is in VR mode,
			// copy the vr motor. Otherwise copy the flat screen motor
			if (GameConfiguration.InVrCameraMode())
			{
				HelperFunctions.CopyComponent(_vrCameraMotor, gameObject);
			}
			else
			{
				HelperFunctions.CopyComponent(_flatScreenCameraMotor, gameObject);
			}

			// Activate the VR camera game object or flat screen game object.
			GameObject activeCameraGO = GameConfiguration.InVrCameraMode() ? _vrCamera : _flatScreenCamera;
			activeCameraGO.SetActive(true);

			// store this for parenting impostors latered
			_cameraChild = activeCameraGO;

			// Work out listener position
			float startingListenerPositionOffset = 10f;

			// if a curve (railcart) camera
			if (_vrCameraMotor != null)
			{
				// Work out listener position taking into account the curve tracking camera offset
				// Only need to worry about the z-axis at the moment.
				startingListenerPositionOffset = Mathf.Abs(_vrCameraMotor.VrCameraActiveSettings.TargetOffset.z);
			}

			// Cleanup the other camera game object
			GameObject otherActiveCamereGO = !GameConfiguration.InVrCameraMode() ? _vrCamera : _flatScreenCamera;
			if (otherActiveCamereGO != null)
			{
				Destroy(otherActiveCamereGO);
			}

			// Flat screen sets up listener positioning
			GameObject listenerGO = null;
			if (!GameConfiguration.InVrCameraMode())
			{
				_flatScreenCameraMotor = GetComponent<FramingCamera>();
				_flatScreenCameraMotor.enabled = true;

				_flatScreenCameraMotor.MyCamera = _flatScreenCamera.GetComponent<UnityEngine.Camera>();
				_flatScreenCameraMotor.MyListener = _flatScreenListener;
				_flatScreenCameraMotor.ListenerFollowDistance = startingListenerPositionOffset;

				if (_flatScreenListener.transform.parent != null)
				{
					_flatScreenListener.transform.parent = null;
					if (SetAsDoNotDestroy)
					{
						DontDestroyOnLoad(_flatScreenListener);
					}

					if (_flatScreenListener.GetComponent<DoNotTrackMe>() == null)
					{
						_flatScreenListener.AddComponent<DoNotTrackMe>();
					}
				}

				_flatScreenCameraMotor.UpdateListenerPosition();
				_flatScreenListener.SetActive(true);
				listenerGO = _flatScreenListener;

				_flatScreenCameraMotor.ReadyToGo = true;
			}
			else
			{
				// Fixes bug where VR mode is active after playing flat screen.
				// We destroy the flat screen listener but when we switch back we don't check for a null.
				// _flatScreenListener.SetActive can't be called on a null; It's null because it's destroyed above
				Destroy(_flatScreenListener);

				_vrCameraMotor = this.GetComponent<CurveTrackingCamera>();
				_vrCameraMotor.MyCamera = _vrCamera.GetComponent<UnityEngine.Camera>();
				listenerGO = _vrCamera;

				_vrCameraMotor.ReadyToGo = true;
			}

			// This must be called after the game object is setup so it doesn't throw a null pointer error
			MelbetixAudio.RegisterListener(listenerGO);

			// Render buffer is treated as a temporary value for may change each frame. Very basic way to force a new one each time.
			if (ShouldUseTempBlit && _flatScreenCameraMotor != null)
			{
				_tempBlitBuffer = RenderTexture.GetTemporary(1920, 1080, 24, RenderTextureFormat.Default, RenderTextureReadWrite.Linear);
				_flatScreenCameraMotor.MyCamera.targetTexture = _tempBlitBuffer;
			}
		}

		public void BlitTempBuffer()
		{
			Graphics.Blit(_tempBlitBuffer, null);
		}
	}
}
