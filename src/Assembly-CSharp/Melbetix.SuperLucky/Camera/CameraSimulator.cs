/*
 * Blends the live flat-screen camera between two camera zones by simulating both zones at once.
 * BeginFlatScreenCameraSimulation spawns two copies of a simulation prefab at the live camera's
 * pose, one with the old zone's settings and one with the new zone's. Each frame, Update moves a
 * 0-to-1 blend value forward and places the CameraManager object between the two simulated poses.
 * When the value reaches 1, or the flat-screen camera reports it cannot blend, Update asks
 * CameraManager to end the simulation. EndFlatScreenCameraSimulation hands the new simulation's
 * state to the real camera and destroys both copies.
 */
namespace Melbetix.SuperLucky.Camera
{
    using Melbetix.SuperLucky.Audio;
    using Melbetix.SuperLucky.Config;
    using Melbetix.SuperLucky.Debug;
    using Melbetix.SuperLucky.Gameplay.Player;
    using Melbetix.SuperLucky.Gameplay;
    using Melbetix.SuperLucky.Global;
    using Melbetix.SuperLucky.Ui;
    using Melbetix.Unity.Config;
    using Melbetix.Unity.Extensions;
    using UnityEngine;

    /// <summary>
    /// This component's purpose is to allow both cameras to simulate themselves so we can execute smooth
    /// transitions between zones with distinct camera axes.
    /// </summary>
    public class CameraSimulator : MonoBehaviour
    {
        /// <summary>
        /// BeginFlatScreenCameraSimulation overwrites this with the new zone's entrance speed, so
        /// the serialized value only holds until the first blend.
        /// </summary>
        [SerializeField]
        [Tooltip("Transition will take 1/CameraBlendLerpSpeed time to finish. So speed .25 takes 4 seconds.")]
        private float _cameraBlendLerpSpeed = .25f;
        /// <summary>
        /// Blend fraction in [0, 1]. Only EndFlatScreenCameraSimulation resets it to 0;
        /// BeginFlatScreenCameraSimulation leaves it as it is.
        /// </summary>
        private float _cameraBlendLerpValue = 0f;

        /// <summary>
        /// instantiated to simulate the motor in the old and new zones when transitioning
        /// </summary>
        [SerializeField]
        [Tooltip("instantiated to simulate the motor in the old and new zones when transitioning")]
        private GameObject _flatScreenCameraSimulationPrefab;

        private GameObject _newZoneCameraSimulation;
        private GameObject _oldZoneCameraSimulation;
        /// <summary>
        /// The CameraManager's own GameObject, whose transform Update writes every blending frame.
        /// </summary>
        private GameObject _flatScreenCameraExisting;

        /// <summary>
        /// True from BeginFlatScreenCameraSimulation until EndFlatScreenCameraSimulation. It gates
        /// both Update's blending and ForceCompleteBlend.
        /// </summary>
        private bool _isBlending = false;

        /// <summary>
        /// Start ->  quat identity
        /// Interrupt transaction and go to end quat
        /// BeginFlatScreenCameraSimulation -> quat identity
        /// zone transition is overridden to an old zone
        /// BeginFlatScreensCSim -> Slerp(quat identity, end quat)
        /// 
        /// We want Slerp(end, quat identity)
        /// </summary>
        private Quaternion _redirectRotation;
        /// <summary>
        /// Set when a new blend begins while one is already running. Update then slerps from
        /// _redirectRotation instead of the old simulation's rotation.
        /// </summary>
        private bool _useRedirectRotation;

        private FlatScreenCameraSettings _oldSettings;
        private FlatScreenCameraSettings _newSettings;

        /// <summary>
        /// Starts and enables the both FlatScreenSimulations, OldZone & NewZone.
        /// </summary>
        /// <param name="oldZoneSettings"> From the old camera zone before entering a new zone. </param>
        public void BeginFlatScreenCameraSimulation(FlatScreenCameraSettings oldZoneSettings, FlatScreenCameraSettings newZoneSettings)
        {
            FramingCamera fsCam = CameraManager.Instance.GetFlatScreenCamera();

            // Without a flat-screen camera, nothing is stored or spawned and the blend state stays
            // as it was.
            if (fsCam == null)
                return;

            _oldSettings = oldZoneSettings;
            _newSettings = newZoneSettings;
            _cameraBlendLerpSpeed = _newSettings.BlendCameraEntranceLerpSpeed;

            _flatScreenCameraExisting = CameraManager.Instance.gameObject; 

            _useRedirectRotation = _isBlending;
            if (_isBlending) //Redirect mid-blend
            {
                // The running simulation is ended first, and the rotation is captured afterwards,
                // so the redirect starts from wherever the camera now points.
                CameraManager.Instance.EndSimulation();
                _redirectRotation = _flatScreenCameraExisting.transform.rotation;
            }
            fsCam.IsBlending = true;
            _isBlending = true;

            // Both simulations spawn at the live camera's current pose. Each gets its settings
            // before SimulationBegan is called.
            _newZoneCameraSimulation = Instantiate(_flatScreenCameraSimulationPrefab,
                                                   _flatScreenCameraExisting.transform.position,
                                                   _flatScreenCameraExisting.transform.rotation);
            _newZoneCameraSimulation.GetComponent<FramingCamera>().FlatScreenCameraActiveSettings = _newSettings;
            _newZoneCameraSimulation.name = "NewZoneCameraSimulation";

            _newZoneCameraSimulation.GetComponent<FramingCamera>().SimulationBegan(fsCam);

            _oldZoneCameraSimulation = Instantiate(_flatScreenCameraSimulationPrefab,
                                                   _flatScreenCameraExisting.transform.position,
                                                   _flatScreenCameraExisting.transform.rotation);
            _oldZoneCameraSimulation.GetComponent<FramingCamera>().FlatScreenCameraActiveSettings = _oldSettings;
            _oldZoneCameraSimulation.name = "OldZoneCameraSimulation";
            // Only the old-zone simulation is set to lerp its position while simulating.
            _oldZoneCameraSimulation.GetComponent<FramingCamera>().LerpPositionWhenSimulating = true;
            _oldZoneCameraSimulation.GetComponent<FramingCamera>().SimulationBegan(fsCam);
        }

        /// <summary>
        /// Completes the flat-screen blend immediately.
        /// </summary>
        public void ForceCompleteBlend()
        {
            if (_isBlending)
            {
                // Clamp01 in Update keeps the value at 1, so on the next frame the exact-1 check
                // ends the simulation.
                _cameraBlendLerpValue = 1;
            }
        }

        /// <summary>
        /// Disables the previously instantiated FlatScreenCameraSimulations.
        /// </summary>
        public void EndFlatScreenCameraSimulation()
        {
            FramingCamera fsCam = CameraManager.Instance.GetFlatScreenCamera();

            if (fsCam == null)
                return;
            
            // Teardown runs if either this component or the camera still thinks a blend is active.
            if (this._isBlending || fsCam.IsBlending)
            {
                _cameraBlendLerpValue = 0f;

                if (fsCam != null && _newZoneCameraSimulation != null)
                {
                    // State is copied before the destroy, so the real camera carries on from the
                    // new zone's simulated pose.
                    fsCam.CopySimStateFrom(_newZoneCameraSimulation.GetComponent<FramingCamera>());
                    Destroy(_newZoneCameraSimulation);
                }
                if (_oldZoneCameraSimulation != null)
                {
                    Destroy(_oldZoneCameraSimulation);
                }

                _isBlending = false;
            }
        }

        private void Update()
        {
            FramingCamera fsCam = CameraManager.Instance.GetFlatScreenCamera();

            if (fsCam == null)
                return;

            if (_isBlending)
            {
                // For example, speed 0.25 with deltaTime 0.02 adds 0.005 per frame and reaches 1
                // after 200 frames, about 4 seconds.
                _cameraBlendLerpValue = Mathf.Clamp01(_cameraBlendLerpValue + Time.deltaTime * _cameraBlendLerpSpeed);
                _flatScreenCameraExisting.transform.position = Vector3.Lerp(_oldZoneCameraSimulation.transform.position, _newZoneCameraSimulation.transform.position, _cameraBlendLerpValue);

                Quaternion startRotation = _useRedirectRotation ? _redirectRotation : _oldZoneCameraSimulation.transform.rotation;
                _flatScreenCameraExisting.transform.rotation = Quaternion.Slerp(startRotation, _newZoneCameraSimulation.transform.rotation, _cameraBlendLerpValue);

                // The exact comparison with 1 works because Clamp01 returns exactly 1 at the top
                // of its range.
                if (_cameraBlendLerpValue.Equals(1) || !fsCam.CanBlend)
                {
                    CameraManager.Instance.EndSimulation();
                    if (!fsCam.CanBlend)
                    {
                        // When blending is not possible, the camera is warped after the simulation
                        // ends.
                        fsCam.Warp();
                    }
                }
            }
        }
    }
}
