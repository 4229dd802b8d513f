/*
 * Each motor update does the following in order. It reads view input into accumulated yaw and
 * pitch offsets (skipped for simulations, during cinematics, or when the target has no input). It
 * picks a goal pitch, which is the override or the settings' angle plus the input offset, and
 * eases the real pitch toward it. It puts the goal OffsetFromCharacter behind a focus point above
 * the player, then snaps or steers there, adds shake, looks at the focus and moves the listener.
 * Settings resolve in this order: explicit, zone, own default, manager default, created default.
 * Simulations copy a source camera's state and ignore player warps.
 */
using System.Collections;
using Melbetix.SuperLucky.Gameplay.Player;
using Melbetix.Unity.Events;
using UnityEngine;

namespace Melbetix.SuperLucky.Camera
{
    // The flat-screen camera motor: orbits the tracked player at the distance and angle of the active settings,
    // turned by the view input, eased toward its goal, with pitch overrides, head-look moments and screen shake;
    // it also places the audio listener. Zone blends run copies of it as simulations.
    public class FramingCamera : CameraMotor
    {
        public GameObject MyListener;
        public float ListenerFollowDistance = 10f;
        public float OrbitSpeed = 120f;
        public float PitchSpeed = 60f;
        public float MinPitch = -10f;
        public float MaxPitch = 70f;
        public float FocusHeight = 1f;
        public bool IsOrbitInverted;
        public bool IsPitchInverted;
        public bool ScreenShakeEnabled = true;
        public bool IsBlending;
        public bool CanBlend = true;
        public bool IsInCinematic;
        public bool LerpPositionWhenSimulating;

        /// <summary>
        /// Written both by the property setter and by ChangeFlatScreenCameraSettings.
        /// </summary>
        private FlatScreenCameraSettings _explicitSettings;
        private FlatScreenCameraSettings _fallbackSettings;
        /// <summary>
        /// Accumulated input yaw in degrees. It persists across frames until
        /// RemoveAllInputRotation.
        /// </summary>
        private float _inputYaw;
        /// <summary>
        /// The input pitch offset from the settings' angle, clamped so angle plus offset stays in
        /// MinPitch..MaxPitch. For example, an angle of 20 limits the offset to -30..50.
        /// </summary>
        private float _inputPitch;
        private float _pitchOverride;
        private bool _hasPitchOverride;
        /// <summary>
        /// A value of zero or less means the override has no expiry and lasts until reset.
        /// </summary>
        private float _pitchOverrideEnd;
        private float _shakeEnd;
        /// <summary>
        /// The pitch actually in use, eased toward the goal pitch at PitchSpeed.
        /// </summary>
        private float _pitch;

        public FlatScreenCameraSettings FlatScreenCameraActiveSettings
        {
            get
            {
                if (_explicitSettings != null)
                {
                    return _explicitSettings;
                }
                var zone = ActiveZone;
                if (zone != null && zone.FlatScreenZoneSettings != null)
                {
                    return zone.FlatScreenZoneSettings;
                }
                if (FlatScreenDefaultSettings != null)
                {
                    return FlatScreenDefaultSettings;
                }
                if (CameraManager.Instance != null && CameraManager.Instance.DefaultFlatScreenCameraSettings != null)
                {
                    return CameraManager.Instance.DefaultFlatScreenCameraSettings;
                }
                if (_fallbackSettings == null)
                {
                    _fallbackSettings = ScriptableObject.CreateInstance<FlatScreenCameraSettings>();
                }
                return _fallbackSettings;
            }
            set { _explicitSettings = value; }
        }

        protected override void Awake()
        {
            base.Awake();
            GlobalEvents.Node.RegisterEventHandler<PlayerWarpEvent>(OnPlayerWarp);
        }

        private void OnPlayerWarp(PlayerWarpEvent e)
        {
            // The this != null test uses Unity's destroyed-object comparison, so a destroyed
            // camera does nothing. Simulations ignore the event.
            if (this != null && e.WarpCamera && !_isSimulation)
            {
                Warp();
            }
        }

        private PlayerController Target
        {
            get { return Tracking != null ? Tracking : PlayerController.Instance; }
        }

        public void ChangeFlatScreenCameraSettings(FlatScreenCameraSettings settings)
        {
            _explicitSettings = settings;
        }

        public override void DoMotorUpdate()
        {
            var target = Target;
            if (target == null)
            {
                return;
            }
            var settings = FlatScreenCameraActiveSettings;
            float dt = Time.deltaTime;

            if (!_isSimulation && !IsInCinematic && target.Input != null)
            {
                Vector2 view = target.Input.ViewInput;
                if (!settings.FixedOrbit)
                {
                    _inputYaw += view.x * OrbitSpeed * dt * (IsOrbitInverted ? -1f : 1f);
                }
                if (!settings.FixedPitch)
                {
                    // Positive view y lowers the pitch unless IsPitchInverted is set.
                    _inputPitch = Mathf.Clamp(_inputPitch - view.y * PitchSpeed * dt * (IsPitchInverted ? -1f : 1f), MinPitch - settings.DesiredCameraAngle, MaxPitch - settings.DesiredCameraAngle);
                }
            }
            // Only overrides with a positive end time expire on their own.
            if (_hasPitchOverride && _pitchOverrideEnd > 0f && Time.time > _pitchOverrideEnd)
            {
                _hasPitchOverride = false;
            }

            float yaw = (settings.FixedOrbit ? settings.FixedOrbitParam : 0f) + _inputYaw;
            float goalPitch = _hasPitchOverride ? _pitchOverride : settings.DesiredCameraAngle + _inputPitch;
            // For example, PitchSpeed 60 and dt 0.02 move the pitch at most 1.2 degrees this
            // frame.
            _pitch = Mathf.MoveTowards(_pitch, goalPitch, PitchSpeed * dt);
            SetRotation(yaw);

            Vector3 focus = target.transform.position + Vector3.up * FocusHeight;
            Quaternion rotation = Quaternion.Euler(_pitch, yaw, 0f);
            Vector3 goal = GetPointOutsideRepeller(focus - rotation * Vector3.forward * settings.OffsetFromCharacter);
            _targetPosition = goal;

            Vector3 position;
            // Snaps straight to the goal when the settings fix the camera to the player, or in a
            // simulation without LerpPositionWhenSimulating.
            if (settings.IsFixedToPlayer || (_isSimulation && !LerpPositionWhenSimulating))
            {
                position = goal;
            }
            else
            {
                Vector3 toGoal = goal - transform.position;
                // Steers toward a desired velocity of a quarter of PositionalSpeedAcceleration
                // times the gap, changing by at most that acceleration per second. For example, an
                // acceleration of 8 and a gap of 2 aim at 4 units/s.
                Velocity = Vector3.MoveTowards(Velocity, toGoal * settings.PositionalSpeedAcceleration * 0.25f, settings.PositionalSpeedAcceleration * dt);
                // The cap is at least the gap length, so a large gap can still close in about a
                // second.
                Velocity = Vector3.ClampMagnitude(Velocity, Mathf.Max(settings.MaximumPositionalSpeed, toGoal.magnitude));
                // The step is capped at the gap, so the camera cannot pass the goal.
                position = transform.position + Vector3.ClampMagnitude(Velocity * dt, toGoal.magnitude);
            }
            if (Time.time < _shakeEnd && ScreenShakeEnabled && settings.EnableScreenShake)
            {
                // Random jitter up to 0.1 units each frame while the shake window lasts.
                position += Random.insideUnitSphere * 0.1f;
            }
            transform.position = position;
            // Looks at the focus from the final, possibly shaken, position.
            transform.rotation = Quaternion.LookRotation(focus - position);
            // The unshaken goal is what gets recorded.
            _lastTargetPosition = goal;
            UpdateListenerPosition();
        }

        public override void Warp(bool recalculatePosition = true, bool ignoreGrounded = true)
        {
            Warp(recalculatePosition, ignoreGrounded, false);
        }

        public void Warp(bool recalculatePosition = true, bool ignoreGrounded = true, bool adjust360Pitch = false)
        {
            var target = Target;
            if (adjust360Pitch)
            {
                // Clears only the input pitch. Input yaw is kept.
                _inputPitch = 0f;
            }
            if (target != null && recalculatePosition)
            {
                var settings = FlatScreenCameraActiveSettings;
                // The pitch is set directly rather than eased. The snapped position does not go
                // through GetPointOutsideRepeller.
                _pitch = _hasPitchOverride ? _pitchOverride : settings.DesiredCameraAngle + _inputPitch;
                float yaw = (settings.FixedOrbit ? settings.FixedOrbitParam : 0f) + _inputYaw;
                Vector3 focus = target.transform.position + Vector3.up * FocusHeight;
                transform.position = focus - Quaternion.Euler(_pitch, yaw, 0f) * Vector3.forward * settings.OffsetFromCharacter;
                transform.rotation = Quaternion.LookRotation(focus - transform.position);
                Velocity = Vector3.zero;
                UpdateListenerPosition();
            }
            base.Warp(recalculatePosition, ignoreGrounded);
        }

        public void WarpTransition()
        {
            IsBlending = false;
            Warp(true, true, false);
        }

        public void UpdateListenerPosition()
        {
            if (MyListener == null)
            {
                return;
            }
            // For example, a ListenerFollowDistance of 10 plus a settings offset of 2 puts the
            // listener 12 units ahead along the view.
            float offset = ListenerFollowDistance + FlatScreenCameraActiveSettings.ListenerOffsetFromCamera;
            MyListener.transform.position = transform.position + transform.forward * offset;
            MyListener.transform.rotation = transform.rotation;
        }

        public void SetScreenShake()
        {
            // Calling again during a shake restarts the 0.3 s window.
            _shakeEnd = Time.time + 0.3f;
        }

        public void AutoPitch(bool enable, bool reset, float duration, float pitch)
        {
            if (reset)
            {
                _hasPitchOverride = false;
            }
            if (enable)
            {
                _hasPitchOverride = true;
                _pitchOverride = pitch;
                // A duration of zero or less gives -1, which holds the override until it is reset.
                _pitchOverrideEnd = duration > 0f ? Time.time + duration : -1f;
            }
        }

        public void RemoveAllInputRotation()
        {
            _inputYaw = 0f;
            _inputPitch = 0f;
        }

        public void BeginAutoHeadLookAnim(AutoHeadLookMoment moment)
        {
            StartCoroutine(HeadLook(moment));
        }

        private IEnumerator HeadLook(AutoHeadLookMoment moment)
        {
            IsInCinematic = true;
            // Blocks view input and pins the pitch override at 0 with no expiry until the
            // animation ends.
            AutoPitch(true, true, -1f, 0f);
            if (moment.HardCutToHeadLook)
            {
                // The hard cut snaps using the override pitch that was just set.
                Warp(true, true, false);
            }
            // The moment's clips play on the rig's animation from its start to its end fraction.
            Animation rig = GetComponent<Animation>();
            AnimationState vertical = PlayHeadLookClip(rig, moment.VerticalHeadLookAnimName, moment.AnimStartTime);
            AnimationState orbit = PlayHeadLookClip(rig, moment.OrbitHeadLookAnimName, moment.AnimStartTime);
            // Waits frame by frame until each clip has stopped or passed the end fraction. A
            // missing clip counts as finished.
            while (IsHeadLookClipPlaying(vertical, moment.AnimEndTime) || IsHeadLookClipPlaying(orbit, moment.AnimEndTime))
            {
                yield return null;
            }
            if (rig != null)
            {
                // Stops every clip on the rig, not only the two head-look clips.
                rig.Stop();
            }
            AutoPitch(false, true, -1f, 0f);
            IsInCinematic = false;
            if (moment != null && moment.EndHeadLookAfterAnim)
            {
                moment.ReleasePlayer();
            }
        }

        private static AnimationState PlayHeadLookClip(Animation rig, string clipName, float startTime)
        {
            // The state is null when there is no rig, the name is empty, or the rig has no clip by
            // that name.
            AnimationState state = rig != null && !string.IsNullOrEmpty(clipName) ? rig[clipName] : null;
            if (state != null)
            {
                // Blends the clip in alongside the others, then jumps to the start fraction.
                rig.Blend(clipName);
                state.normalizedTime = startTime;
            }
            return state;
        }

        private static bool IsHeadLookClipPlaying(AnimationState state, float endTime)
        {
            return state != null && state.enabled && state.normalizedTime < endTime;
        }

        public void SimulationBegan(FramingCamera source)
        {
            // Marked as a simulation before the warp, so player warp events are ignored from here
            // on.
            _isSimulation = true;
            if (source != null)
            {
                CopySimStateFrom(source);
                Tracking = source.Tracking;
            }
            Warp(true, true, false);
        }

        public void SimulationEnded()
        {
            // Only IsBlending is cleared. The simulation flag stays set.
            IsBlending = false;
        }

        public void CopySimStateFrom(FramingCamera other)
        {
            if (other == null)
            {
                return;
            }
            // The override end time and the shake window are not copied, so a copied override
            // never expires on its own.
            _inputYaw = other._inputYaw;
            _inputPitch = other._inputPitch;
            _pitch = other._pitch;
            _hasPitchOverride = other._hasPitchOverride;
            _pitchOverride = other._pitchOverride;
            Velocity = other.Velocity;
            transform.position = other.transform.position;
            transform.rotation = other.transform.rotation;
        }
    }
}
