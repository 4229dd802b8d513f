namespace Melbetix.SuperLucky.Camera
{
    using System;
    using System.Collections;
    using System.Collections.Generic;
    using System.Diagnostics;
    using Debug = UnityEngine.Debug;
    using Melbetix.SuperLucky.Audio;
    using Melbetix.SuperLucky.Config;
    using Melbetix.SuperLucky.Debug;
    using Melbetix.SuperLucky.Gameplay.Player;
    using Melbetix.SuperLucky.Global;
    using Melbetix.SuperLucky.Ui;
    using Melbetix.Unity.Config;
    using Melbetix.Unity.Events;
    using Melbetix.Unity.Extensions;
    using UnityEngine;
    using UnityEngine.UI;

    /// <summary>
    /// The CameraMotor class is an abstract class describing all functionality needed for a camera motor.
    /// </summary>
    public abstract class CameraMotor : MonoBehaviour
    {
        public enum CameraMode
        {
            Normal,
            AxisLocked
        }

        public class CameraWarpEvent
        {
            public CameraMotor Motor { get; private set; }
            /// <summary>When this is true, we are only adding zones externally, and want to keep existing zones in play.</summary>
            public bool DoNotResetZones { get; private set; }
            /// <summary>
            /// doNotResetZones defaults to false, which is what Warp sends.
            /// </summary>
            public CameraWarpEvent(CameraMotor motor, bool doNotResetZones = false)
            {
                Motor = motor;
                DoNotResetZones = doNotResetZones;
            }
        }

        /// <summary>
        /// This is an arbitrarily long distance value. Use it to set the camera's draw distance so that it appears
        /// infinite, because there's no infinity in Unity :(
        /// </summary>
        public const float ArbitraryLongDrawDistance = 5000f;

        /// <summary>
        /// We mantain this CameraZone reference in case we need access to this original zone.
        /// </summary>
        protected CameraZone _lastZone;

        #region references
        public Camera MyCamera;
        [HideInInspector]
        public FlatScreenCameraSettings FlatScreenDefaultSettings;
        [HideInInspector]
        public VrCameraSettings DefaultVrSettings;

        public Transform CameraTransform;

        /// <summary>
        /// Player controller about which the camera rotates.
        /// </summary>
        public PlayerController Tracking;

        /// <summary>
        /// Transform tracked instead of the player controller, when the level settings provide one.
        /// </summary>
        private Transform _overrideTrackingTransform;

        /// <summary>
        /// Material used for fading out the camera when it's not dependent on more visual or other effect
        /// driving it.
        /// </summary>
        public Material DefaultFadeMaterial;
        /// <summary>
        /// Material used for fading in/out in short durations. It's dirty terribly once the timescale drops down, a lot,
        /// so we switch to this one for short fades.
        /// </summary>
        public Material FastFadeMaterial;
        /// <summary>
        /// If this is true, the target position should be interpolated from a source point to a specific point
        /// specified by Target.position rather than Target.position etc.
        /// </summary>
        protected bool _basePositionOverride;
        /// <summary>
        /// This is used internally to override, rather than the same field of target position.
        /// </summary>
        protected Vector3 _overriddenBasePosition;
        #endregion

        /// <summary>
        /// The color that the camera fades to when we invoke FadeIn()/FadeOut()
        /// </summary>
        public Color FadeColor = Color.black;

        private PlayerController _tracking;

        #region zone color and collider repeller support for soft and hard fade outs
        /// <summary>
        /// List of colliders bad for the camera to be inside.
        /// </summary>
        protected List<Collider> _repellerColliders = new List<Collider>();
        #endregion

        #region Shake and freeze support

        private float _lastLevelLoad;
        /// <summary>Camera shake in this instance.</summary>
        private float _shakeDuration;
        /// <summary>Camera shake in this instance.</summary>
        private float _shakeTimeRemaining;
        /// <summary>Camera shake in this instance.</summary>
        private float _shakeStartTime;
        #endregion

        #region camera fades
        private MelbetixScreenOverlay[] _fadeOverlays;
        [SerializeField]
        private Color _backgroundColor = Color.black;
        private float _freezeDuration = .15f;
        private float _shakeIntensity = .1f;
        private float _shakeDecayFactor = 1f;
        private eFadeDirection _fadeDirection;
        #endregion

        #region zones
        /// <summary>
        /// Keeps track of what zones are currently in play.
        /// </summary>
        private LinkedList<CameraZone> _zonePriorityList = new LinkedList<CameraZone>();
        private int _lastSettingsFrame = -1;
        #endregion

        #region positional data
        private float _minFade;

        /// <summary>
        /// Where the camera wants to be when it's simulating.
        /// </summary>
        protected Vector3 _targetPosition;

        /// <summary>
        /// The last target position used during simulation. This is used when fading out.
        /// </summary>
        protected Vector3 _lastTargetPosition;
        protected float _lastPossibleMotionTime;
        protected float _lastPossibleInputTime;
        public Vector3 Velocity;

        [SerializeField]
        private bool _enableWallCollisions;
        [SerializeField]
        protected bool _isSimulation;
        #endregion

        /// <summary>
        /// Center anchor for various purposes.
        /// </summary>
        [HideInInspector]
        public float BaseAxisHeight;

        public static CameraMotor Instance { get; private set; }

        /// <summary>
        /// Time when we last loaded a new level.
        /// </summary>
        public float LastLevelLoad { get { return _lastLevelLoad; } }
        
        /// <summary>
        /// The total time to freeze the camera's position.
        /// </summary>
        public float TargetPositionFreezeTime { get; set; }

        /// <summary>
        /// Returns true if the target position is frozen.
        /// </summary>
        public bool IsTargetPositionFrozen { get { return Time.time < TargetPositionFreezeTime; } }

        /// <summary>
        /// Amount of time the camera should remain frozen.
        /// </summary>
        public float FreezeTime { get; set; }
        
        /// <summary>
        /// The camera stays frozen for _freezeDuration (.15 s) after FreezeTime. WarpAndFreeze sets
        /// FreezeTime to now, which gives a .15 s freeze.
        /// </summary>
        public bool IsFrozen { get { return Time.time < FreezeTime + _freezeDuration; } }

        /// <summary>
        /// The rotation on the current camera's Y axis.
        /// </summary>
        public float YawRotation { get; private set; }

        /// <summary>
        /// Base center anchor in all three axes.
        /// </summary>
        public Transform CenterAnchor { get; private set; }

        /// <summary>
        /// Time when a zone was last removed from the priority list.
        /// </summary>
        /// <remarks>This is used to identify when we are sliding between two zones.</remarks>
        public float LastZoneRemoval { get; private set; }

        public float CurrentFadeIntensity { get { return _currentFadeIntensity; } }

        /// <summary>
        /// The first zone in the priority list that still exists and is active.
        /// </summary>
        public CameraZone ActiveZone
        {
            get
            {
                // List order is priority, so the earliest-added zone that still exists and is
                // active wins. The null test also catches destroyed zones, because of Unity's
                // object equality.
                for (LinkedListNode<CameraZone> node = _zonePriorityList.First; node != null; node = node.Next)
                {
                    if (node.Value != null && node.Value.gameObject.activeInHierarchy)
                        return node.Value;
                }
                return null;
            }
        }
        public bool UnderExternalControl
        {
            get
            {
                CameraZone zone = this.ActiveZone;
                // A zone counts as external control either by its type or by not allowing outside
                // motion.
                return zone != null && (zone.ActiveZoneType == CameraZone.ZoneType.ExternalControl || !zone.AllowsForOutsideMotion);
            }
        }
        /// <summary>
        ///  Either trytofade in, or fade out. 
        /// </summary>
        public eFadeDirection FadeDirection
        {
            get
            {
                return _fadeDirection;
            }
        }

        public bool ReadyToGo { get; set; }

        /// <summary>
        /// If this is true, we are fading in, or out, currently.
        /// </summary>
        public bool IsFading { get; private set; }

        /// <summary>
        /// This receives a value between 0 and 1. The camera will approach, but never reach, this value.
        /// I will be used to fade a single frame of black, as an example.
        /// </summary>
        public float MinFade { get { return _minFade; } set { _minFade = value; } }

        public abstract void DoMotorUpdate();

        #region Zone System
        public void SetBasePositionOverride(Vector3 overriddenBasePosition)
        {
            _basePositionOverride = true;
            _overriddenBasePosition = overriddenBasePosition;
        }

        public void ReleaseBasePositionOverride()
        {
            _basePositionOverride = false;
        }

        protected void SetAxisBaseHeight()
        {
            this.BaseAxisHeight = PlayerController.Instance.LastGroundContactPosition.y;
        }

        protected float GetAxisBaseHeightOffset(Vector3 trackingPoint)
        {
            // The height is measured from the player's last ground contact. With a base of 2 and a
            // tracking y of 5, the offset is 3.
            return trackingPoint.y - this.BaseAxisHeight;
        }

        #endregion

        #region Settings Related Functions
        /// <summary>
        /// Returns the zone's flat screen settings, or the default settings if the zone has none.
        /// </summary>
        /// <param name="zone">Zone.</param>
        protected FlatScreenCameraSettings GetFlatScreenCameraSettingsForZone(CameraZone zone)
        {
            // A missing zone and a zone with no flat-screen settings both fall back to the
            // manager's defaults.
            if (zone == null || zone.FlatScreenZoneSettings == null)
                return CameraManager.Instance.DefaultFlatScreenCameraSettings; //No sufficient settings
            
            return zone.FlatScreenZoneSettings;
        }
        #endregion

        public void ClearZoneList()
        {
            // Unlike RemoveAllZones, this leaves _lastSettingsFrame and LastZoneRemoval untouched.
            _zonePriorityList.Clear();
        }

        /// <summary>
        /// This is critical for certain interpolations.
        /// </summary>
        /// <param name="yaw"></param>
        public void SetRotation(float yaw)
        {
            this.YawRotation = yaw;

            // The rotation is replaced by a pure yaw around world up, which drops any pitch or
            // roll on this transform.
            this.transform.rotation = Quaternion.AngleAxis(yaw, Vector3.up);
        }

        public static void AddZone(CameraZone zone)
        {
            if (Instance != null)
                Instance.AddZoneInternal(zone);
        }

        private void AddZoneInternal(CameraZone zone)
        {
            // Duplicate and null zones are ignored. _lastSettingsFrame is set to -1 on every
            // change to the list.
            if (zone != null && !this._zonePriorityList.Contains(zone))
            {
                this._lastSettingsFrame = -1;
                this._zonePriorityList.AddLast(zone);
            }
        }

        public static void RemoveZone(CameraZone zone)
        {
            if (Instance != null)
                Instance.RemoveZoneInternal(zone);
        }

        public static void RemoveAllZones()
        {
            if (Instance != null)
                Instance.RemoveAllZonesInternal();
        }

        private void RemoveAllZonesInternal()
        {
            // Unlike RemoveZoneInternal, this always updates LastZoneRemoval, even when the list
            // was already empty.
            this._zonePriorityList.Clear();
            this._lastSettingsFrame = -1;
            LastZoneRemoval = Time.time;
        }

        private void RemoveZoneInternal(CameraZone zone)
        {
            // LastZoneRemoval moves only when a zone was actually removed.
            if (this._zonePriorityList.Remove(zone))
            {
                this._lastSettingsFrame = -1;
                LastZoneRemoval = Time.time;
            }
        }

        /// <summary>
        /// Resets the current frame's camera position required to run the camera with a standard frame rate again.
        /// </summary>
        /// <remarks>Called upon respawn after a fall.
        /// If this is ever called from something other than the player, the get trackingPosition call needs to
        /// be redirected to something more user-friendly.</remarks>
        public static void WarpToTrack()
        {
            if (Instance != null)
                Instance.Warp(true, true);
        }

        public static void FreezeTargetPosition(float duration)
        {
            if (Instance != null)
            {
                // Max keeps the later end time, so a short freeze never cuts a longer one. If a
                // freeze runs to 12 s and a call at 10 s asks for 1 s, the end time stays 12.
                float newFreeze = Time.time + duration;
                Instance.TargetPositionFreezeTime = Mathf.Max(Instance.TargetPositionFreezeTime, newFreeze);
            }
        }

        /// <summary>
        /// Sets the current position of the camera to somewhere near the tracking position of the player when you pass in the origin.
        /// </summary>
        /// <seealso cref="CalculatePositionFromOrigin(Vector3, bool)"/>
        public static void WarpAndFreeze(Vector3 targetTrackingPosition, bool fade = true, bool ignoreGrounded = false)
        {
            if (CameraMotor.Instance != null)
            {
                // The position is computed first because Warp is then called with
                // recalculatePosition false.
                CameraMotor.Instance.CalculatePositionFromOrigin(targetTrackingPosition, ignoreGrounded);
                CameraMotor.Instance.Warp(false, true);
                CameraMotor.Instance.FreezeTime = Time.time;
                if (fade)
                {
                    CameraMotor.Instance.FadeIn(.25f, 0f);
                }
            }
        }

        /// <summary>
        /// This method sets the new camera position and rotation from a source positional point.
        /// </summary>
        public virtual void CalculatePositionFromOrigin(Vector3 origin, bool ignoreGrounded = false)
        {
        }

        private void FindFadeOverlays()
        {
            List<MelbetixScreenOverlay> rawFadeOverlays = HelperFunctions.FindComponentsInChildren<MelbetixScreenOverlay>(this);
            //We don't need to find the loading overlay. It should be disabled anyway.
            for (int fadeOverlayIndex = 0; fadeOverlayIndex < rawFadeOverlays.Count; fadeOverlayIndex++)
            {
                MelbetixScreenOverlay overlay = rawFadeOverlays[fadeOverlayIndex];
                if (overlay.TypeOfOverlay == MelbetixScreenOverlay.OverlayType.LoadingScreenOverlay)
                {
                    overlay.enabled = false;
                }
            }
            // Only fade overlays are kept. Loading overlays are disabled first and then dropped.
            rawFadeOverlays.RemoveAll((overlay) => overlay.TypeOfOverlay != MelbetixScreenOverlay.OverlayType.FadeOverlay);
            //Save this for performance.
            _fadeOverlays = rawFadeOverlays.ToArray();
        }

        protected virtual void Awake()
        {
            // A disabled motor skips both the Instance registration and the scene-loaded
            // subscription. Removing the handler in OnDestroy is then a harmless no-op.
            if (!enabled)
            {
                return; //We were disabled in editor before runtime.
            }

            // Simulation motors never become Instance, so the static zone, warp and freeze calls
            // never reach them.
            if (!_isSimulation)
                Instance = this;

            CenterAnchor = new GameObject("CameraCenterAnchor").transform;
            CenterAnchor.parent = transform;
            CenterAnchor.localPosition = Vector3.zero;
            CenterAnchor.localRotation = Quaternion.identity;

            GameConfiguration.OnAllScenesLoaded += OnAllScenesLoaded;
        }

        void OnDestroy()
        {
            GameConfiguration.OnAllScenesLoaded -= OnAllScenesLoaded;
        }

        private void Update()
        {
            if (CameraManager.Instance.CameraEnabled && (_isSimulation || ReadyToGo))
            {
                DoMotorUpdate();
            }
            else
            {
                // While the camera is disabled, the motion and input timestamps keep up with
                // Time.time. Time spent disabled is therefore not counted as idle.
                if (this.ReadyToGo && !CameraManager.Instance.CameraEnabled)
                {
                    _lastPossibleMotionTime = Time.time;
                    _lastPossibleInputTime = Time.time;
                }
            }
        }

        /// <summary>
        /// Makes the camera shake for editor and system testing.
        /// </summary>
        public void SetCameraShake()
        {
            if (!GameConfiguration.InVrCameraMode())
            {
                CameraManager.Instance.GetFlatScreenCamera().SetScreenShake();
            }
        }

        #region Camera Settings
        private void RefreshClipPlanes(Camera currentCamera, float farClipPlane, float nearClipPlane)
        {
            if (currentCamera == null)
                return;

            currentCamera.farClipPlane = farClipPlane;
            currentCamera.nearClipPlane = nearClipPlane;
            currentCamera.backgroundColor = this._backgroundColor;
            currentCamera.clearFlags = CameraClearFlags.SolidColor;
        }

        /// <summary>
        /// Before the camera begins to run for the first time and after we reset clip planes, we recalculate the far clip plane based
        /// on the designer's settings, if any.
        /// </summary>
        /// <remarks>
        /// This is critical for the depth texture to be set properly. However, the coroutine starts after the initial render pass to draw the
        /// depth texture has occurred. So, the depth texture doesn't render for a frame, and the clip plane behind the act is not visible.
        /// </remarks>
        private void RefreshFarClipPlanes()
        {
            if (GameConfiguration.Instance.ActiveLevelSettings == null)
                return;

            // With linear fog, the far plane is the fog end. Otherwise it is 5000. A Value
            // clip-plane type overrides both. The near plane always comes from the level settings.
            float farClipPlane = RenderSettings.fog && RenderSettings.fogMode == FogMode.Linear ? RenderSettings.fogEndDistance : ArbitraryLongDrawDistance;
            float nearClipPlane = GameConfiguration.Instance.ActiveLevelSettings.NearClipPlane;
            if (GameConfiguration.Instance.ActiveLevelSettings.ClipPlaneType == LevelSettings.LevelClipPlaneType.Value)
            {
                farClipPlane = GameConfiguration.Instance.ActiveLevelSettings.FarClipPlane;
            }
            Camera currentCamera = this.CameraTransform.GetComponent<Camera>();
            RefreshClipPlanes(currentCamera, farClipPlane, nearClipPlane);
            if (this.CenterAnchor != null)
                RefreshClipPlanes(this.CenterAnchor.GetComponent<Camera>(), farClipPlane, nearClipPlane);
        }

        /// <summary>
        /// Located here in the case we need to swap out generic but crucial camera services needed for finalizing the setting of the camera into the scene.
        /// </summary>
        /// <returns></returns>
        private IEnumerator Initialize()
        {
            // Non-simulation motors wait for ReadyToGo before anything is set up. Simulation
            // motors run setup on the first frame.
            while (!ReadyToGo && !_isSimulation)
            {
                yield return null;
            }

            RefreshFarClipPlanes();
            FindFadeOverlays();
            // This mask has every bit set except the UI layer, so the AND below only removes UI
            // from what is already culled in.
            int noUIMask = ~(1 << LayerMask.NameToLayer("UI"));
            // Zero means this camera sends no mouse events to objects.
            MyCamera.eventMask = 0;
            MyCamera.cullingMask &= noUIMask;
            HelperFunctions.EnsureComponent<PointOfInterest>(MyCamera).Type = PointOfInterestType.Camera;
            MyCamera.useOcclusionCulling = ConfigUtility.IsBoolSet("useOcclusionCulling");
            MyCamera.depthTextureMode = ConfigUtility.IsBoolSet("disableDepthTexture") ? DepthTextureMode.None : DepthTextureMode.Depth;
            UIDevControls.Initialize();
            UIFPSView.Initialize();
            DebugOverlay.Initialize();

            UpdateCurrentFadeMaterial();

            if (PlayerController.Instance == null && !GameConfiguration.InVrCameraMode())
            {
                // This clears the initial full fade only when there is no player and no VR camera.
                // Otherwise the screen stays faded until something fades it in.
                this.SetFade(0f);
            }

            yield break;
        }
        #endregion

        #region Unity events
        protected virtual void InternalStart()
        {
            StartCoroutine(Initialize());
        }

        private void Start()
        {
            // This runs before InternalStart, so the initialization coroutine runs on the
            // persistent object.
            if (CameraManager.SetAsDoNotDestroy)
                DontDestroyOnLoad(this.gameObject);
            InternalStart();
        }
        #endregion

        public virtual void Warp(bool recalculatePosition = true, bool ignoreGrounded = true)
        {
            // The base Warp ignores both arguments and always raises the event with
            // DoNotResetZones false.
            GlobalEvents.Node.SendEvent(new CameraWarpEvent(this));
        }

        protected virtual void OnAllScenesLoaded()
        {
            if (!enabled)
            {
                return; //We were disabled in editor before runtime.
            }
            if (GameConfiguration.Instance.ActiveLevelSettings != null)
            {
                _overrideTrackingTransform = GameConfiguration.Instance.ActiveLevelSettings.OverrideTargetTransform;
            }

            //Refreshes the dependency on the fog ending distance in case it changed.
            RefreshFarClipPlanes();

            //Perform a last camera warp just to reoriente the camera.
            Warp();
            // The mid-transition flag is cleared only after the clip planes are refreshed and the
            // warp event has been sent.
            GameConfiguration.CameraIsMidSceneTransition = false;
        }

        /// <summary>
        /// Returns true if the camera is totally faded out.
        /// </summary>
        /// <returns></returns>
        public bool IsFadedOut()
        {
            return _currentFadeIntensity >= 1f;
        }

        /// <summary>
        /// Starts the FadeOverlay coroutine at a specified duration (in seconds).
        /// </summary>
        /// <param name="duration">Duration.</param>
        public void FadeOut(float duration = .25f, float delay = 0f, bool overrideCurrentFade = true)
        {
            EventLog.Info("Fading camera out.", new object[0]);
            // When overrideCurrentFade is false and a fade is running, the request is dropped
            // rather than queued.
            if (_currentFadeCoroutine != null && overrideCurrentFade)
            {
                EndFade();
                StopCoroutine(_currentFadeCoroutine);
                _currentFadeCoroutine = null;
            }

            if (_currentFadeCoroutine == null)
            {
                _fadeDirection = eFadeDirection.Out;
                _currentFadeCoroutine = StartCoroutine(FadeOverlay(duration, delay));
            }
        }

        /// <summary>
        /// Starts the FadeOverlay coroutine at a specified duration (in seconds).
        /// </summary>
        /// <param name="duration">Duration.</param>
        public void FadeIn(float duration = .25f, float delay = 0f, bool overrideCurrentFade = true)
        {
            EventLog.Info("Fading camera in.", new object[0]);
            if (_currentFadeCoroutine != null && overrideCurrentFade)
            {
                EndFade();
                StopCoroutine(_currentFadeCoroutine);
                _currentFadeCoroutine = null;
            }

            if (_currentFadeCoroutine == null)
            {
                _fadeDirection = eFadeDirection.In;
                _currentFadeCoroutine = StartCoroutine(FadeOverlay(duration, delay));
            }   
        }

        private void UpdateCurrentFadeMaterial(float duration = 0)
        {
            // The threshold is the duration scaled by the time scale. A .2 s fade at timeScale .5
            // counts as .4 s and gets DefaultFadeMaterial. A null material leaves each overlay's
            // current material in place.
            Material mat = duration / Time.timeScale <= .3f ? this.FastFadeMaterial : this.DefaultFadeMaterial;
            // This requires _fadeOverlays to be set, so it must run after FindFadeOverlays. Every
            // overlay is enabled here at the current intensity, which starts at 1, so the screen
            // starts fully faded.
            for (int overlayIndex = 0; overlayIndex < _fadeOverlays.Length; overlayIndex++)
            {
                MelbetixScreenOverlay overlay = _fadeOverlays[overlayIndex];
                overlay.OverlayIntensity = _currentFadeIntensity;
                overlay.OverlayColor = FadeColor;
                if (mat != null)
                {
                    overlay.OverlayMaterial = mat;
                }
                overlay.enabled = true;
            }
        }

        /// <summary>
        /// Coroutine executes a fade-in, or fade-out, dependent on the FadeDirection enumeration.
        /// </summary>
        /// <param name="duration">Duration.</param>
        /// <param name="delay">Delay.</param>
        /// <returns></returns>
        IEnumerator FadeOverlay(float duration, float delay)
        {
            // Before Initialize has found the overlays, a fade does nothing.
            if (_fadeOverlays == null)
                yield break;

            IsFading = true;
            // A single destroyed overlay triggers a full re-scan, not just removal of that one
            // entry.
            for (int fadeOverlayIndex = 0; fadeOverlayIndex < _fadeOverlays.Length; fadeOverlayIndex++)
            {
                if (_fadeOverlays[fadeOverlayIndex] == null)
                {
                    //An overlay is gone, so look them up again.
                    FindFadeOverlays();
                    break;
                }
            }
            UpdateCurrentFadeMaterial(duration);
            // The delay and the fade both use unscaled time, so pausing or slow motion does not
            // stretch them.
            float startTime = Time.unscaledTime;
            while (Time.unscaledTime < startTime + delay)
            {
                yield return null;
            }

            // This is the rate per unscaled second. A duration of .25 gives 4 per second, so a
            // full 1-to-0 fade lasts .25 s. A fade that starts from a partial intensity ends
            // proportionally sooner.
            float fadeSpeed = 1 / duration;

            while (true)
            {
                if (_fadeDirection == eFadeDirection.In)
                {
                    _currentFadeIntensity = Mathf.Max(0, _currentFadeIntensity - (Time.unscaledDeltaTime * fadeSpeed));
                }
                else
                {
                    _currentFadeIntensity = Mathf.Min(1, _currentFadeIntensity + (Time.unscaledDeltaTime * fadeSpeed));
                }

                for (int fadeOverlayIndex = 0; fadeOverlayIndex < _fadeOverlays.Length; fadeOverlayIndex++)
                {
                    MelbetixScreenOverlay overlay = _fadeOverlays[fadeOverlayIndex];
                    // Overlays never show less than _minFade, but _currentFadeIntensity itself can
                    // still go down to 0. Completion below is judged on _currentFadeIntensity, not
                    // on what is displayed.
                    overlay.OverlayIntensity = Mathf.Max(_minFade, _currentFadeIntensity);
                    overlay.OverlayColor = FadeColor;
                }
                if ((_fadeDirection == eFadeDirection.In && _currentFadeIntensity <= 0) || 
                    (_fadeDirection == eFadeDirection.Out && _currentFadeIntensity >= 1))
                {
                    //End the process. We are now complete.
                    EndFade();
                    _currentFadeCoroutine = null;
                    yield break;
                }
                yield return null;
            }
        }

        public void EndFade()
        {
            // EndFade reads _fadeDirection before FadeIn/FadeOut overwrite it, so it finishes the
            // interrupted fade's direction. Overlays are disabled only after a fade-in with no
            // minimum fade. In every other case they stay enabled at their last intensity.
            if (_fadeDirection == eFadeDirection.In && _minFade == 0f)
            {
                //Also disable the overlay explicitly.
                for (int fadeOverlayIndex = 0; fadeOverlayIndex < _fadeOverlays.Length; fadeOverlayIndex++)
                {
                    MelbetixScreenOverlay overlay = _fadeOverlays[fadeOverlayIndex];
                    if (overlay != null)
                        overlay.enabled = false;
                }
            }

            IsFading = false;
        }

        public void SetFade(float fadeAmount)
        {
            SetFade(fadeAmount, Color.black);
        }

        public void SetFade(float fadeAmount, Color fadeColor)
        {
            // The minimum fade is stored even during a fade, where FadeOverlay applies it each
            // frame. The overlays are written directly only when no fade is running.
            // _currentFadeIntensity is not changed.
            _minFade = fadeAmount;

            if (IsFading)
                return;

            if (fadeAmount <= 0f)
            {
                for (int fadeOverlayIndex = 0; fadeOverlayIndex < _fadeOverlays.Length; fadeOverlayIndex++)
                {
                    MelbetixScreenOverlay overlay = _fadeOverlays[fadeOverlayIndex];
                    if (overlay != null)
                        overlay.enabled = false;
                }
            }
            else
            {
                for (int fadeOverlayIndex = 0; fadeOverlayIndex < _fadeOverlays.Length; fadeOverlayIndex++)
                {
                    MelbetixScreenOverlay overlay = _fadeOverlays[fadeOverlayIndex];
                    if (overlay != null)
                    {
                        overlay.enabled = true;
                        overlay.OverlayColor = fadeColor;
                        overlay.OverlayIntensity = fadeAmount;
                    }
                }
            }
        }

        #region Colliders
        public void RegisterRepeller(Collider _collider)
        {
            _repellerColliders.Add(_collider);
        }

        /// <summary>
        /// Unity also invokes a public Reset as an editor message when the component is reset.
        /// </summary>
        public void Reset()
        {
            _repellerColliders.Clear();
            _basePositionOverride = false;
        }

        /// <summary>
        /// Repellers are walked from the end so RemoveAt on a destroyed collider never skips the
        /// next entry. Each repeller that still contains the point adjusts the result of the one
        /// before it, so later-registered repellers are applied first.
        /// </summary>
        protected Vector3 GetPointOutsideRepeller(Vector3 targetPosition)
        {
            for (int repellerColliderIndex = _repellerColliders.Count - 1; repellerColliderIndex >= 0; repellerColliderIndex--)
            {
                Collider _collider = _repellerColliders[repellerColliderIndex];
                if (_collider == null)
                {
                    _repellerColliders.RemoveAt(repellerColliderIndex);
                    continue;
                }
                if (_collider.bounds.Contains(targetPosition))
                {
                    //First determine which direction the target position is in the view of the collider. loosely.
                    Vector3 difference = this.transform.position - _collider.bounds.min;
                    float minOffset = Mathf.Min(difference.x, difference.y, difference.z);
                    if (difference.x > minOffset)
                        difference.x = 0;
                    if (difference.y > minOffset)
                        difference.y = 0;
                    if (difference.z > minOffset)
                        difference.z = 0;
                    difference *= -1;

                    Vector3 differenceTip = _collider.bounds.max - this.transform.position;
                    float maxOffset = Mathf.Min(differenceTip.x, differenceTip.y, differenceTip.z);
                    // The max corner wins only when it is strictly closer. In the example above,
                    // (9,5,5) has a minimum of 5, so the -x face is kept. Axes tied for the
                    // minimum all stay non-zero.
                    if (maxOffset < minOffset) //Override this difference vector because it has a better candidate
                    {
                        difference = differenceTip;
                        if (difference.x > maxOffset)
                            difference.x = 0;
                        if (difference.y > maxOffset)
                            difference.y = 0;
                        if (difference.z > maxOffset)
                            difference.z = 0;
                    }

                    //Now push the target position along that vector so that it's outside of the view of the collider.
                    if (difference == Vector3.zero) //The camera already sits on the collider's face, so it stays there.
                        targetPosition = this.transform.position;
                    else if (difference.x != 0)
                    {
                        targetPosition.x = this.transform.position.x + difference.x;
                    }
                    else if (difference.y != 0)
                    {
                        targetPosition.y = this.transform.position.y + difference.y;
                    }
                    else
                    {
                        targetPosition.z = this.transform.position.z + difference.z;
                    }
                }
            }
            return targetPosition;
        }

        public Vector3 ApplyCollisionAvoidance(Vector3 deltaTargetPosition)
        {
            if (_enableWallCollisions)
            {
                // A hit on the right adds (hit distance - 3.25) with the default radius and
                // distance. That term is negative inside the cast range, so a right wall pushes
                // left and a left wall pushes right. A right hit 1.25 away gives -2.
                float sidewaysDistance = 0;
                RaycastHit hit;
                if (Physics.SphereCast(this.transform.position, CollisionSpherecastRadius, Vector3.right, out hit, CollisionSpherecastDistance))
                {
                    sidewaysDistance += (hit.point - this.transform.position).magnitude - (CollisionSpherecastDistance + CollisionSpherecastRadius);
                }
                if (Physics.SphereCast(this.transform.position, CollisionSpherecastRadius, Vector3.left, out hit, CollisionSpherecastDistance))
                {
                    sidewaysDistance -= (hit.point - this.transform.position).magnitude - (CollisionSpherecastDistance + CollisionSpherecastRadius);
                }
                // Mathf.Sign(0) is 1, so a zero x delta counts as moving right. The x delta is
                // only bent when it heads toward the nearer wall.
                if (sidewaysDistance != 0 && Mathf.Sign(deltaTargetPosition.x) != Mathf.Sign(sidewaysDistance))
                {
                    // The Lerp factor is |sidewaysDistance| / 2 and Lerp clamps it to 1. A value
                    // of -2 therefore replaces the x delta entirely with -min(2, |Velocity.z|).
                    deltaTargetPosition.x = Mathf.Lerp(deltaTargetPosition.x, 
                                                       Mathf.Sign(sidewaysDistance) * Mathf.Min(Mathf.Abs(sidewaysDistance), Mathf.Abs(this.Velocity.z)),
                                                       Mathf.Abs(sidewaysDistance) / (CollisionSpherecastDampDistance));
                }
            }
            return deltaTargetPosition;
        }
        #endregion

        public float CollisionSpherecastRadius = .25f;
        public float CollisionSpherecastDistance = 3f;
        public float CollisionSpherecastDampDistance = 2f;
        private float _currentFadeIntensity = 1f;
        private Coroutine _currentFadeCoroutine;

        #region Tracking the player transform
        public Vector3 GetTrackingPosition()
        {
            // The level's override transform takes precedence over the player. With neither set,
            // this returns the world origin.
            if (this._overrideTrackingTransform != null)
            {
                return this._overrideTrackingTransform.position;
            }
            else if (this.Tracking != null)
            {
                return this.Tracking.transform.position;
            }
            return Vector3.zero;
        }
        #endregion

        public enum eFadeDirection
        {
            In,
            Out
        }
    }
}
