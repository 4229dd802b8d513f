/*
 * Base behaviour for platforms the player can collide with, giving subclasses a pausable
 * simulation clock. SteppedUpdate counts down any pause set by PauseForDuration, and the Paused
 * setter calls OnPauseChange when the state flips. Otherwise SteppedUpdate advances SimTime and
 * calls the virtual Simulate. SteppedUpdate runs from Update with Time.deltaTime, or through
 * DelayedWork against the player object if UseSteppedSim is true at Start. A repeated DelayedWork
 * job keeps InVisualRange current, and the Set* helpers move the object through its Rigidbody or
 * through its transform.
 */
using Melbetix.SuperLucky.Gameplay.Player;
using Melbetix.Unity.Debug;
using UnityEngine;

namespace LT
{
    public class Platform : TriggerOnPlayerCollision
    {
        #region Fields
        [Tooltip("Distance for effects to be able to play on this platform. If <= 0, it will use AnimationEffects.VisualSimulationRange")]
        public float VisualRangeOverride;
        /// <summary>
        /// Default squared range, which is 40 units, used when VisualRangeOverride is not positive.
        /// </summary>
        private const float VisualSimulationRangeSquared = 40f * 40f;
        #endregion
        #region Properties
        public float SimTime
        {
            get; private set;
        }
        private bool _paused;
        public bool Paused
        {
            get
            {
                return _paused;
            }
            set
            {
                // OnPauseChange runs only on a real change, so SteppedUpdate can assign true on
                // every paused frame without firing it again.
                if (_paused != value)
                {
                    _paused = value;
                    OnPauseChange(_paused);
                }
            }
        }
        public float PauseRemaining
        {
            get;
            private set;
        }
        public bool InVisualRange
        {
            get;
            private set;
        }
        #endregion
        #region Methods
        /// <summary>
        /// Gives the component's object a kinematic Rigidbody with a mass of 100 if it has none; an
        /// existing Rigidbody is left unchanged.
        /// </summary>
        public static void EnsureRigidbody(Component comp)
        {
            if (comp == null)
                return;
            if(comp.GetComponent<Rigidbody>() == null)
            {
                Rigidbody r = comp.gameObject.AddComponent<Rigidbody>();
                r.mass = 100f;
                r.isKinematic = true;
            }
        }
        [SerializeField]
        private float _initialPauseTime;
        public void SetLocalPosition(Vector3 localPosition)
        {
            // MovePosition takes world space, so with a parent the local position is first
            // converted through parent.TransformPoint.
            if(GetComponent<Rigidbody>() != null)
            {
                if(transform.parent != null)
                {
                    localPosition = transform.parent.TransformPoint(localPosition);
                }
                GetComponent<Rigidbody>().MovePosition(localPosition);
            }
            else
            {
                transform.localPosition = localPosition;
            }
        }
        public void SetPosition(Vector3 position)
        {
            // A non-kinematic body is moved through its Rigidbody. A kinematic body, such as the
            // one EnsureRigidbody adds, or an object with no Rigidbody is set through the
            // transform.
            if (GetComponent<Rigidbody>() != null && ! GetComponent<Rigidbody>().isKinematic)
            {
                GetComponent<Rigidbody>().MovePosition(position);
            }
            else
            {
                transform.position = position;
            }
        }
        public void SetRotation(Quaternion rotation)
        {
            if (GetComponent<Rigidbody>() != null && !GetComponent<Rigidbody>().isKinematic)
            {
                GetComponent<Rigidbody>().MoveRotation(rotation);
            }
            else
            {
                transform.rotation = rotation;
            }
        }
        #endregion
        #region MonoBehaviours
        private bool _createdMeshes = false;
        private Transform _cameraTransform;
        private void CheckVisualRange()
        {
            float range;
            // Squares the override so both branches compare squared distances; e.g. an override of
            // 10 becomes 100.
            if (VisualRangeOverride > 0f)
            {
                range = VisualRangeOverride * VisualRangeOverride;
            }
            else
            {
                range = VisualSimulationRangeSquared;
            }
            // Looks up the camera transform until one is found, then keeps it; until then
            // InVisualRange holds its last value.
            if(_cameraTransform == null && Camera.main != null)
            {
                _cameraTransform = Camera.main.transform;
            }
            if (_cameraTransform != null)
            {
                InVisualRange = (_cameraTransform.position - transform.position).sqrMagnitude < range;
            }
        }
        public void PauseForDuration(float duration)
        {
            // A pause can be extended but never shortened: asking for 2 s while 3 s remain keeps 3
            // s.
            PauseRemaining = Mathf.Max(PauseRemaining, duration);
        }
        protected override void Awake()
        {
            // Set before base.Awake and overriding the field's initial true, so the Update path is
            // used unless something sets this back to true before Start.
            UseSteppedSim = false;
            EnsureRigidbody(this);
            base.Awake();
        }
        public bool UseSteppedSim = true;
        virtual protected void Start()
        {
            if (_initialPauseTime > 0f)
            {
                PauseForDuration(_initialPauseTime);
            }
            DelayedWork.AddRepeated(new DelayedWorkAction(this, CheckVisualRange, null), 20);
            if (UseSteppedSim)
            {
                DelayedWork.AddDynamicallyStepped(PlayerController.Instance.gameObject, this, SteppedUpdate);
            }
        }
        protected virtual void Update()
        {
            if (UseSteppedSim == false && Game.IsSimulationStopped == false)
            {
                SteppedUpdate(Time.deltaTime);
            }
        }
        /// <summary>
        /// The countdown subtracts Time.deltaTime. When it reaches zero or below, Paused clears and
        /// Simulate runs in the same step; e.g. 0.01 s left with a 0.016 s frame ends the pause on
        /// that frame.
        /// </summary>
        virtual protected void SteppedUpdate(float deltaTime)
        {
            if (PauseRemaining > 0f)
            {
                Paused = true;
                PauseRemaining -= Time.deltaTime;
                if (PauseRemaining <= 0f)
                {
                    Paused = false;
                }
            }
            if (Paused == false)
            {
                // SimTime advances only while unpaused, so it counts simulated time rather than
                // elapsed time.
                SimTime += deltaTime;
                Simulate(deltaTime);
            }
        }
        virtual protected void OnPauseChange(bool state)
        {
        }
        virtual protected void Simulate(float deltaTime)
        {
        }
        #endregion
    }
}
