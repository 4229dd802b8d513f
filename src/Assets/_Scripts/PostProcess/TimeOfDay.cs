/*
 * Drives a time-of-day look on the shared sun light and global fog controller. It can either blend
 * their current values toward the first keys of the gradients, or run a timed cycle along those
 * gradients. The instances are looked up on Start or later in Update, and their original values
 * are recorded so OnDisable can write them back. Update acts on the one-shot triggers and then
 * runs LerpUpdate and/or CycleUpdate. LerpToStart and StartCycle only set the flags and the time
 * window those methods read. A blend started with its cycle flag set hands over to the cycle when
 * it finishes.
 */
using Melbetix.Unity.Audio;
using UnityEngine;

namespace Melbetix.SuperLucky.PostProcess
{
    using Debug = UnityEngine.Debug;

    public class TimeOfDay : MonoBehaviour
    {
        [SerializeField] private GlobalFogControl _gfc;
        [SerializeField] private SunLight _sunlight;

        #region Fields
        /// <summary>
        /// Set by LerpToStart and StartCycle, each of which clears the other, and cleared when a
        /// run's progress reaches 1.
        /// </summary>
        [HideInInspector] public bool LerpActive = false;
        [HideInInspector] public bool CycleActive = false;

        [SerializeField] public bool ActivateCycleOnPlay = false;
        /// <summary>
        /// One-shot triggers for the inspector: Update clears each one as it acts on it.
        /// </summary>
        [SerializeField] public bool ActivateLerp = false;
        [SerializeField] public bool ActivateCycle = false;

        [SerializeField] private float _cycleTime = 10.0f;
        [SerializeField] private float _lerpTime = 10.0f;
        [SerializeField] private AnimationCurve _lerpCurve;

        /// <summary>
        /// Fractions of the way from the sun's horizontal heading toward straight down, so 0.01
        /// keeps the start near the horizon.
        /// </summary>
        [SerializeField][Range(0.01f, 0.99f)] private float _sunStartAngle = 0.01f;
        [SerializeField][Range(0.01f, 0.99f)] private float _sunEndAngle = 0.99f;
        [SerializeField] private Gradient _sunColor;
        [SerializeField] private AnimationCurve _godRays;
        [SerializeField] private Gradient _fogColor;
        [SerializeField] private Gradient _skyColor;
        [SerializeField] private Gradient _horizonColor;
        /// <summary>
        /// Window of the current run in Time.time seconds; progress is the elapsed share of it.
        /// </summary>
        private float _startTime = 0.0f;
        private float _endTime = 0.0f;
        private bool _startCycle = false;
        /// <summary>
        /// When on, CycleUpdate runs every frame at _testLerp, ignoring the timer and CycleActive.
        /// </summary>
        [SerializeField] private bool _test = false;
        [SerializeField][Range(0.0f, 1.0f)] private float _testLerp = 0.0f;

        /// <summary>
        /// Captured when the instances are found, and written back in OnDisable.
        /// </summary>
        private Quaternion _origSunRotation;
        private Color _origSunColor;
        private Color _origFogColor;
        private Color _origSkyColor;
        private Color _origHorizonColor;
        private float _origGodRayAmount;
        #endregion


        #region Unity
        private void Start()
        {
            GetSunlight();
            GetGFC();
            if (ActivateCycleOnPlay)
            {
                ActivateCycle = true;
                // Calling Update here consumes ActivateCycle at once, so the cycle starts this
                // frame rather than the next.
                Update();
            }
        }

        private void GetSunlight()
        {
            // Attach the sun light
            if (SunLight.Instance != null)
            {
                _sunlight = SunLight.Instance;
                _origSunRotation = _sunlight.Light.transform.rotation;
                _origSunColor = _sunlight.Light.color;
            }
        }

        private void GetGFC()
        {
            // Attach the fog controller
            if (GlobalFogControl.Instance != null)
            {
                _gfc = GlobalFogControl.Instance;
                _origFogColor = _gfc.FogColor;
                _origSkyColor = _gfc.SkyColor;
                _origHorizonColor = _gfc.HorizonColor;
                _origGodRayAmount = _gfc.GodRayAmount;
            }
        }

        /// <summary>
        /// Undoes the effect on the shared instances so they keep no leftover time-of-day look.
        /// </summary>
        private void OnDisable()
        {
            // Reset everything
            if (_sunlight != null)
            {
                _sunlight.Light.transform.rotation = _origSunRotation;
                _sunlight.Light.color = _origSunColor;
            }
            if (_gfc != null)
            {
                _gfc.FogColor = _origFogColor;
                _gfc.SkyColor = _origSkyColor;
                _gfc.HorizonColor = _origHorizonColor;
                _gfc.GodRayAmount = _origGodRayAmount;
            }
        }

        public void LerpToStart(bool _startCycleAtEnd)
        {
            LerpActive = true;
            CycleActive = false;
            _startTime = Time.time;
            _endTime = _startTime + _lerpTime;
            // Remembered so LerpUpdate can start the cycle once this blend completes.
            _startCycle = _startCycleAtEnd;
        }

        public void StartCycle()
        {
            CycleActive = true;
            LerpActive = false;
            _startTime = Time.time;
            _endTime = _startTime + _cycleTime;
        }

        void LerpUpdate()
        {
            // Elapsed share of the window. For example, started at 5 s with _lerpTime 10, this is
            // 0.25 at 7.5 s; it passes 1 once time runs out, so it is capped and ends the blend.
            float lerp = (Time.time - _startTime) / (_endTime - _startTime);
            if (lerp >= 1.0f)
            {
                lerp = 1.0f;
                LerpActive = false;
            }

            // The curve reshapes progress, and clamping keeps a curve that overshoots from pushing
            // the blends past their targets.
            lerp = _lerpCurve.Evaluate(lerp);
            lerp = Mathf.Clamp01(lerp);

            // Each blend starts from the current value, not a saved one, so the weight compounds
            // over frames; the result lands on the first gradient key when lerp reaches 1.
            _gfc.FogColor = Color.Lerp(_gfc.FogColor, _fogColor.Evaluate(0), lerp);
            _gfc.SkyColor = Color.Lerp(_gfc.SkyColor, _skyColor.Evaluate(0), lerp);
            _gfc.HorizonColor = Color.Lerp(_gfc.HorizonColor, _horizonColor.Evaluate(0), lerp);
            _gfc.GodRayAmount = _gfc.GodRayAmount * (1.0f-lerp) + _godRays.Evaluate(0) * lerp;

            _sunlight.Light.color = Color.Lerp(_sunlight.Light.color, _sunColor.Evaluate(0), lerp);

            // Keep only the horizontal heading, so the sun keeps its compass direction while its
            // elevation comes from _sunStartAngle.
            Vector3 sunFwd = _sunlight.Light.transform.forward;
            sunFwd.y = 0.0f;
            sunFwd.Normalize();

            Vector3 startDir = Vector3.Lerp(sunFwd, Vector3.down, _sunStartAngle);
            Vector3 newDir = Vector3.Lerp(_sunlight.Light.transform.forward, startDir, lerp);
            _sunlight.Light.transform.rotation = Quaternion.LookRotation(newDir, Vector3.up);

            // Once done, hand over to the cycle; CycleUpdate then runs in this same Update call,
            // because Update checks CycleActive afterwards.
            if (!LerpActive && _startCycle)
            {
                StartCycle();
            }
        }

        void CycleUpdate()
        {
            float lerp = 0.0f;
            if (_test)
            {
                lerp = _testLerp;
            }
            else
            { 
                lerp = (Time.time - _startTime) / (_endTime - _startTime);
                if (lerp >= 1.0f)
                {
                    lerp = 1.0f;
                    CycleActive = false;
                }
            }

            lerp = _lerpCurve.Evaluate(lerp);
            lerp = Mathf.Clamp01(lerp);

            // Unlike the blend, each value is read straight from the gradients at the current
            // progress.
            _gfc.FogColor = _fogColor.Evaluate(lerp);
            _gfc.SkyColor = _skyColor.Evaluate(lerp);
            _gfc.HorizonColor = _horizonColor.Evaluate(lerp);
            _gfc.GodRayAmount = _godRays.Evaluate(lerp);

            _sunlight.Light.color = _sunColor.Evaluate(lerp);

            Vector3 sunFwd = _sunlight.Light.transform.forward;
            sunFwd.y = 0.0f;
            sunFwd.Normalize();

            Vector3 startDir = Vector3.Lerp(sunFwd, Vector3.down, _sunStartAngle);
            Vector3 endDir = Vector3.Lerp(sunFwd, Vector3.down, _sunEndAngle);
            // Interpolate between the two elevations; with 0.01 and 0.99 the direction moves from
            // near the horizon to nearly straight down.
            Vector3 newDir = Vector3.Lerp(startDir, endDir, lerp);

            _sunlight.Light.transform.rotation = Quaternion.LookRotation(newDir, Vector3.up);

            // Reports cycle progress (0 to 1) to the named audio parameter on every frame the
            // cycle runs.
            MelbetixAudio.SetRTPC("RTPC_DayCycle", lerp, null);
        }

        void Update()
        {
            // The instances may not exist yet at Start, so the lookup is retried each frame; until
            // both are found, nothing else runs.
            if (_sunlight == null)
            {
                GetSunlight();
            }

            if (_sunlight == null)
            {
                Debug.Log("No SunLight.Instance");
                return;
            }

            if (_gfc == null)
            {
                GetGFC();
            }

            if (_gfc == null)
            {
                Debug.Log("No GlobalFogControl.Instance");
                return;
            }

            // Triggers are handled before the updates, so a trigger set this frame takes effect
            // immediately.
            if (ActivateLerp)
            {
                ActivateLerp = false;
                LerpToStart(false);
            }

            if (ActivateCycle)
            {
                ActivateCycle = false;
                StartCycle();
            }

            if (LerpActive)
            {
                LerpUpdate();
            }

            if (CycleActive || _test)
            {
                CycleUpdate();
            }
        }
        #endregion

    }

}
