/*
 * Moves a clone NPC around an origin in bursts and controls whether it can be hurt. After a
 * countdown it plays a telegraph animation, and an animation keyframe event named by
 * _moveAnimationEvent turns movement on. While moving, the clone follows a spline, or without one
 * circles the origin about world up, and always faces the origin. Movement stops once the
 * unclamped spline parameter has gone more than _splineAmountToMoveBeforeStop past the last stop
 * point, which restarts the countdown. DoUpdate does nothing until Init has set the origin, and
 * MakeInvulnerable and MakeVulnerable also need Init first because Init fetches the components
 * they use.
 */
namespace Melbetix.SuperLucky.Gameplay.Npc.Controllers
{
    using Melbetix.SuperLucky.Effects;
    using Melbetix.SuperLucky.Gameplay.Character;
    using UnityEngine;

    public class NpcNinjaCatCloneController : NPCControllerElement
    {
        [SerializeField]
        private GameObject _invulnerableShellPrefab;

        [SerializeField]
        private AnimationEffects _animationEffects;

        [SerializeField]
        private LineRenderer3D _lineRenderer;

        [SerializeField]
        private float _rotationSpeed = 270f;

        [SerializeField]
        private float _splineAmountToMoveBeforeStop = 0.25f;

        [SerializeField]
        private float _durationBetweenMovement = 2f;

        [SerializeField]
        private string _telegraphMoveAnimTrigger = "Telegraph_Move";

        [SerializeField]
        private string _moveAnimationEvent = "Move";

        private NpcNinjaCatBossController _owner;
        private GameObject _invulnerableShell;
        private Spline _splineToFollow;
        /// <summary>
        /// Kept in the range 0 to 1. _unclampedSplineSampleTime grows without wrapping, so the stop
        /// distance can be measured across the wrap. For example, a step from 0.9 to 1.05 stores
        /// 0.05 here and 1.05 there.
        /// </summary>
        private float _splineSampleTime;

        private float _unclampedSplineSampleTime;
        private float _cloneMovementTimer;
        private float _splineLastSampleStopTime;
        private bool _shouldMove;
        private bool _telegraphAnimTriggered;

        private CharacterHealth _characterHealth;
        private ResponseKillsPlayerOnHitElement _responseKillsPlayerOnHitElement;
        private Transform _originTransform;

        public Vector3 Position => NPC.transform.position;

        public Quaternion Rotation => NPC.transform.rotation;

        private void Start()
        {
            _animationEffects.AnimationCallback += KeyFrameEventCallback;
        }

        public void Init(NpcNinjaCatBossController owner, Spline splineToFollow, LineRenderer3D lineRenderer)
        {
            _owner = owner;
            Init(_owner.transform, splineToFollow, lineRenderer);
        }

        public void Init(Transform origin, Spline splineToFollow, LineRenderer3D lineRenderer)
        {
            _originTransform = origin;
            _splineToFollow = splineToFollow;
            // Starts from the nearest point on the spline, so the clone does not jump when it
            // first moves.
            _splineSampleTime = _splineToFollow.GetClosestPointParam(transform.position);
            _unclampedSplineSampleTime = _splineSampleTime;
            _splineLastSampleStopTime = _splineSampleTime;
            // The first telegraph waits the full duration.
            _cloneMovementTimer = _durationBetweenMovement;
            _shouldMove = false;
            _lineRenderer = lineRenderer;

            _characterHealth = GetComponent<CharacterHealth>();
            _responseKillsPlayerOnHitElement = GetComponent<ResponseKillsPlayerOnHitElement>();

            if (_lineRenderer != null)
            {
                _lineRenderer.SetLineRendererPoints(transform, _originTransform);
                _lineRenderer.gameObject.SetActive(true);
            }
        }

        private void OnDestroy()
        {
            if (_invulnerableShell != null)
            {
                Destroy(_invulnerableShell);
            }

            if (_lineRenderer != null)
            {
                // The line renderer passed to Init is destroyed together with the clone.
                Destroy(_lineRenderer.gameObject);
            }
        }

        public override void DoUpdate(float deltaTime)
        {
            if (_invulnerableShell != null)
            {
                _invulnerableShell.transform.position = Position;
            }

            if (_originTransform != null)
            {
                _cloneMovementTimer -= Time.deltaTime;

                // If the trigger name is empty, this branch runs every frame and skips the
                // telegraph and keyframe step. Resetting _shouldMove below then has no effect.
                if (_shouldMove || _telegraphMoveAnimTrigger == string.Empty)
                {
                    if (_splineToFollow != null)
                    {
                        transform.position = _splineToFollow.GetPositionOnSpline(_splineSampleTime);
                        // Moves _rotationSpeed/360 of the spline per second. At 270 that is 0.75
                        // per second, so a stop amount of 0.25 ends a burst after about a third of
                        // a second.
                        _splineSampleTime += Time.deltaTime * _rotationSpeed / 360f;
                        _unclampedSplineSampleTime += Time.deltaTime * _rotationSpeed / 360f;
                        // Subtracting 1 once is enough while each frame's step stays below 1.
                        _splineSampleTime = _splineSampleTime > 1f ? _splineSampleTime - 1f : _splineSampleTime;
                        transform.rotation = Quaternion.LookRotation(_originTransform.position - Position);
                    }
                    else
                    {
                        Vector3 cloneToOrigin = Position - _originTransform.position;
                        // Turns the offset by _rotationSpeed*deltaTime degrees per frame. The
                        // unclamped time does not change in this branch, so the stop check below
                        // does not end the movement.
                        cloneToOrigin = Quaternion.AngleAxis(_rotationSpeed * deltaTime, Vector3.up) * cloneToOrigin;
                        transform.position = cloneToOrigin + _originTransform.position;
                        transform.rotation = Quaternion.LookRotation(-cloneToOrigin);
                    }

                    // Check if the spline has been sampled enough to make the clones stop
                    float nextLastSampleStopTime = _splineLastSampleStopTime + _splineAmountToMoveBeforeStop;
                    if (nextLastSampleStopTime < _unclampedSplineSampleTime)
                    {
                        // Uses the actual current value rather than nextLastSampleStopTime, so the
                        // overshoot from this burst does not carry into the next one.
                        _splineLastSampleStopTime = _unclampedSplineSampleTime;
                        _cloneMovementTimer = _durationBetweenMovement;
                        _shouldMove = false;
                    }
                }
                else if (_cloneMovementTimer <= 0 && !_telegraphAnimTriggered)
                {
                    // The flag makes sure the trigger fires only once per wait.
                    // KeyFrameEventCallback clears it when the move event arrives.
                    NPC.Visual.TriggerAnim(_telegraphMoveAnimTrigger);
                    _telegraphAnimTriggered = true;
                }
            }
        }

        private void KeyFrameEventCallback(string eventName)
        {
            // Matches the event name exactly, case included.
            if (string.Compare(eventName, _moveAnimationEvent) == 0)
            {
                _shouldMove = true;
                _telegraphAnimTriggered = false;
            }
        }

        public void MakeInvulnerable()
        {
            // The shell is created on the first call to either method and has no parent. DoUpdate
            // moves it to the clone each frame, and OnDestroy removes it.
            if (_invulnerableShellPrefab != null && _invulnerableShell == null)
            {
                _invulnerableShell = GameObject.Instantiate(_invulnerableShellPrefab);
            }

            // Uses components that Init fetched, so Init must run first.
            _characterHealth.Invulnerable = true;
            _responseKillsPlayerOnHitElement.CanDamagePlayer = true;

            if (_invulnerableShell != null)
            {
                _invulnerableShell.SetActive(true);
            }
        }

        public void MakeVulnerable()
        {
            if (_invulnerableShellPrefab != null && _invulnerableShell == null)
            {
                _invulnerableShell = GameObject.Instantiate(_invulnerableShellPrefab);
            }

            _characterHealth.Invulnerable = false;
            _responseKillsPlayerOnHitElement.CanDamagePlayer = false;

            if (_invulnerableShell != null)
            {
                _invulnerableShell.SetActive(false);
            }
        }
    }
}
