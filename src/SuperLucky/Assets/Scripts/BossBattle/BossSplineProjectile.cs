/*
 * Moves a boss projectile along a spline in FixedUpdate, damages the player on contact while
 * heading outward, and lets a swipe send it back toward its source. A spawner calls SetSpline,
 * SetReturnSpline, then DoAttack; DoAttack sets a positive direction, and that is what starts
 * movement, since FixedUpdate idles while the direction is zero. A swipe reverses the direction,
 * optionally onto the return spline. Reaching the far end fizzles the projectile. Reaching the
 * start while returning explodes it on the source and invokes HitSourceAction.
 */
using Melbetix.Unity.Utility;
using Melbetix.SuperLucky.Gameplay.Player;
using Melbetix.SuperLucky.Interactions;
using Melbetix.Unity.Debug;
using Melbetix.SuperLucky.Effects;
using UnityEngine;

namespace Melbetix.SuperLucky.Gameplay.BossBattle
{
    // A simple projectile that follows a spline
    public class BossSplineProjectile : Element
    {
        [SerializeField]
        private float _speed = 10f;
        [SerializeField]
        private AnimationCurve _scaleOverSpline;
        [SerializeField]
        private MathUtility.SineLerpType _attackLerpType = MathUtility.SineLerpType.Sine;
        [SerializeField]
        private MathUtility.SineLerpType _returnLerpType = MathUtility.SineLerpType.SineStop;
        [SerializeField]
        private Spline _spline;
        [SerializeField]
        private Spline _returnSpline;
        [SerializeField]
        private float _initialLerpDuration = 1f;
        [SerializeField]
        private EffectData _fizzleEffect;
        [SerializeField]
        private EffectData _splodeOnSourceEffect;
        [SerializeField]
        private EffectData _splodeOnTargetEffect;
        [SerializeField]
        private float _spawnScale = 0.25f;

        /// <summary>
        /// Normalized spline parameter, clamped to 0..1 while on the path; 0 is the start and 1 the
        /// far end.
        /// </summary>
        private float _splinePosition;
        /// <summary>
        /// Zero means idle, 1 means travelling outward after DoAttack, and a negative value means
        /// returning; its magnitude scales the speed.
        /// </summary>
        [SerializeField]
        private float _splineDirection;

        [SerializeField]
        private bool _returnOnSwipe;
        [SerializeField]
        private float _returnSpeedMultiplier = 2f;

        [SerializeField]
        private bool _faceHorizontal;
        private Vector3 _initialScale;
        /// <summary>
        /// Progress of the blend from the projectile's own pose onto the spline, from 0 to 1 over
        /// _initialLerpDuration seconds; SetSpline resets it.
        /// </summary>
        private float _currentLerp;
        private Vector3 _attackPosition;
        private Quaternion _attackRotation;

        public delegate void HitSourceCallback();

        /// <summary>
        /// Invoked only when a returning projectile reaches the start of its spline.
        /// </summary>
        public HitSourceCallback HitSourceAction;

        private MathUtility.SineLerpType _currentLerpType;

        /// <summary>
        /// Set before Destroy, which Unity defers to the end of the frame, so callers can tell that
        /// a projectile has finished even though it is not yet null.
        /// </summary>
        public bool DidSplode { get; private set; }

        void Reset()
        {
            _scaleOverSpline = AnimationCurve.Linear(0f, 0f, 1f, 1f);
        }

        public void SetSpline(Spline spline)
        {
            _currentLerp = 0f;
            _spline = spline;
            if (spline != null)
            {
                // Starts from the parameter nearest the current position, so a projectile launched
                // from an anchor or swiped mid-flight joins the spline where it already is.
                _splinePosition = spline.GetClosestPointParam(transform.position, 5, 0f, 1f, 0.01f);
            }
            else
            {
                // no spline
                _spline = null;
            }
        }

        public void SetReturnSpline(Spline spline)
        {
            _returnSpline = spline;
        }

        public void DoAttack()
        {
            _currentLerpType = _attackLerpType;
            _splineDirection = 1f;
            _attackPosition = transform.position;
            _attackRotation = transform.rotation;
        }

        public void Fizzle()
        {
            if (_fizzleEffect != null)
            {
                _fizzleEffect.DoEffects(transform.position, transform.rotation, true);
            }
            DidSplode = true;
            Destroy(gameObject);
        }

        private void SplodeOnSource()
        {
            if (_splodeOnSourceEffect != null)
            {
                _splodeOnSourceEffect.DoEffects(transform.position, transform.rotation, true);
            }
            DidSplode = true;
            // The callback below still runs because Destroy only takes effect after the current
            // frame's updates.
            Destroy(gameObject);
            if (HitSourceAction != null)
            {
                HitSourceAction();
            }
        }

        private void SplodeOnTarget()
        {
            if (_splodeOnTargetEffect != null)
            {
                _splodeOnTargetEffect.DoEffects(transform.position, transform.rotation, true);
            }
            DidSplode = true;
            Destroy(gameObject);
        }

        private void OnTriggerEnter(Collider hitCollider)
        {
            // Only outward-moving projectiles hurt the player; idle or returning ones pass
            // through.
            if (_splineDirection <= float.Epsilon)
            {
                return;
            }

            // if this is not the player, skip
            if (!hitCollider.CompareTag("Player"))
            {
                return;
            }

            var player = hitCollider.GetComponentInParent<PlayerController>();
            if(player == null)
            {
                return;
            }

            player.Events.SendEvent(new DamageInteractionEvent(this, DamageType.Default, 1, DeathType.Damage));
            SplodeOnTarget();
        }

        private void OnSwipeEvent(SwipeInteractionEvent e)
        {
            // Only an outward projectile can be swiped back, so a swipe while it is returning is
            // ignored and not accepted.
            if(_returnOnSwipe && _splineDirection > 0)
            {
                e.Accept();
                if(_returnSpline != null)
                {
                    SetSpline(_returnSpline);
                    // DoAttack resets the direction to 1, so the negation below always starts from
                    // the same value; the return easing then replaces the attack easing.
                    DoAttack();
                    _currentLerpType = _returnLerpType;
                }
                // With the default multiplier of 2, direction 1 becomes -2, so the projectile
                // travels back twice as fast toward parameter 0.
                _splineDirection = -_splineDirection * _returnSpeedMultiplier;
            }
        }

        void Awake()
        {
            _initialScale = transform.localScale;
            // The projectile spawns shrunk, and FixedUpdate grows it back toward _initialScale
            // while it moves outward.
            transform.localScale = _initialScale * _spawnScale;
        }

        void Start()
        {
            Events.RegisterEventHandler<SwipeInteractionEvent>(OnSwipeEvent);
        }

        void FixedUpdate()
        {
            // do nothing if we don't have a spline to fllow
            if(MathUtility.IsZero(_splineDirection) || _spline == null)
            {
                return;
            }
            // Advances by a fraction of the spline each step. Speed 10, length 20 and a 0.02 s
            // step give 10/20*0.02 = 0.01, so the outward trip takes 100 steps, about 2 s.
            _splinePosition += _splineDirection * (_speed / _spline.Length) * Time.deltaTime;

            // if we reached the end, end
            if (_splinePosition >= 1f && _splineDirection > 0f)
            {
                Fizzle();
                return;
            }
            if(_splinePosition <= 0f && _splineDirection < 0f)
            {
                SplodeOnSource();
                return;
            }

            // make sure we can get the next point/rotation
            _splinePosition = Mathf.Clamp01(_splinePosition);
            var point = _spline.GetPositionOnSpline(_splinePosition);

            // account for the end of the spline, e.g. mover
            float nextOffset = 1f / _spline.Length;
            // Near the end the look-ahead would pass 1, so the sample is taken behind instead.
            // With length 20 the offset is 0.05, and at 0.97 it becomes -0.05.
            if(_splinePosition + nextOffset > 1f)
            {
                nextOffset = -nextOffset;
            }
            var nextPoint = _spline.GetPositionOnSpline(_splinePosition + nextOffset);

            var dir = nextPoint - point;
            if (_faceHorizontal)
            {
                dir.y = 0f;
            }
            // A zero direction, such as a vertical tangent flattened by _faceHorizontal, keeps the
            // current rotation because LookRotation needs a nonzero vector.
            var rot = dir.sqrMagnitude > 0f ? Quaternion.LookRotation(dir) : transform.rotation;

            // the scale part
            if (_splineDirection > 0f)
            {
                // Scale is only driven outward, so a returning projectile keeps its size. With a
                // linear curve, halfway along gives 0.25 + 0.75*0.5 = 0.625 of full size.
                transform.localScale = _initialScale * Mathf.Lerp(_spawnScale, 1f, _scaleOverSpline.Evaluate(_splinePosition));
            }

            // the lerp part
            if(_currentLerp >= 1f)
            {
                transform.position = point;
                transform.rotation = rot;
                return;
            }
            _currentLerp += Time.deltaTime / _initialLerpDuration;
            float t = MathUtility.SineLerpCurve(_currentLerp, _currentLerpType);
            // Lerping from the current pose instead of a fixed start compounds each step, which
            // eases the projectile from its anchor onto the moving spline point.
            transform.position = Vector3.Lerp(transform.position, point, t);
            transform.rotation = Quaternion.Lerp(transform.rotation, rot, t);
        }
    }
}
