/*
 * Moves this object along a Spline by advancing a spline parameter each frame at Speed world units
 * per second, optionally taking the spline's orientation too. StartFollowingSpline sets the
 * spline, start parameter and running flag; it is reached from Start, from StartTrigger or by
 * direct call, and StopTrigger clears the flag. Update converts Speed into parameter units using
 * the spline's Length, records ReachedEnd, and passes the unbounded parameter through WrapValue
 * before placing the object.
 */
using Melbetix.SuperLucky.EditorHelpers;
using Melbetix.Unity.Events;
using UnityEngine;
using UnityEngine.Serialization;

namespace Melbetix.Unity.Animation
{
    public class MelbetixSplineAnimator : MonoBehaviour
    {
        /// <summary>
        /// Set once progress covers the whole StartParam to EndParam span; only
        /// StartFollowingSpline clears it, so it stays true while looping.
        /// </summary>
        public bool ReachedEnd { get; private set; }
        
        [SharedTrigger(VisualLinkType.Trigger, false)]
        public string StartTrigger;
        
        [SharedTrigger(VisualLinkType.Trigger, false)]
        public string StopTrigger;

        [FormerlySerializedAs("FollowSpline")]
        [SerializeField] private Spline _followSpline;

        [SerializeField] private bool _followSplineOnStart;
        
        /// <summary>
        /// Speed in game units per second
        /// </summary>
        [Tooltip("Speed in game units per second")]
        public float Speed = 5.0f;
        
        public WrapMode wrapMode = WrapMode.Once;

        [FormerlySerializedAs("Started")]
        private bool _started = false;

        public bool FollowRotation = false;

        public bool GoBackwards;

        public float StartParam = 0.0f;
        public float EndParam = 1.0f;

        /// <summary>
        /// Raw parameter that keeps running past EndParam; WrapValue turns it into the value
        /// actually sampled.
        /// </summary>
        private float _passedTime;

        public void StartFollowingSpline(Spline spline, bool resetTimeToNearest)
        {
            // The spline being replaced gets its collision toggle set back to false before the new
            // one is stored.
            if (_followSpline != null)
            {
                ToggleSplineCollision(_followSpline, false);    
            }
            
            _followSpline = spline;

            if (_followSpline != null)
            {
                ToggleSplineCollision(_followSpline, true);

                if (resetTimeToNearest)
                {
                    // Starts from the parameter nearest the current position and makes it
                    // StartParam, so the span and wrapping are measured from there.
                    _passedTime = _followSpline.GetClosestPointParam(transform.position, 
                        5, 0, 1, 0.01f);
                    StartParam = _passedTime;
                }

                // With EndParam 0 the sign of EndParam - StartParam is negative, so Update moves
                // toward the spline's start.
                if (GoBackwards)
                {
                    EndParam = 0;
                }
            }
            
            // Set even when the spline is null; Update then idles until a spline is assigned.
            _started = true;
            ReachedEnd = false;
        }

        void Start()
        {
            if (!string.IsNullOrEmpty(StartTrigger))
            {
                SharedTrigger.Listen(this, OnStartTrigger, StartTrigger);
            }
            
            if (!string.IsNullOrEmpty(StopTrigger))
            {
                SharedTrigger.Listen(this, OnStopTrigger, StopTrigger);
            }
            
            if (_followSpline != null)
            {
                ToggleSplineCollision(_followSpline, true);
            
                if (_followSplineOnStart)
                {
                    StartFollowingSpline(_followSpline, true);
                }    
            }
        }

        void ToggleSplineCollision(Spline spline, bool ignore)
        {
            if (spline == null)
            {
                return;
            }

            HelperFunctions.ToggleIgnoreCollision(transform, spline.transform, ignore);
        }
        
        void OnStartTrigger()
        {
            StartFollowingSpline(_followSpline, true);
        }
        
        void OnStopTrigger()
        {
            _started = false;
        }

        void Update()
        {
            if (!_started || _followSpline == null)
            {
                return;
            }
            
            // Speed / Length turns world units into parameter units: Speed 5 on Length 50 with
            // deltaTime 0.02 adds 0.002 per frame, negated when EndParam is below StartParam.
            _passedTime += Time.deltaTime * Mathf.Sign(EndParam - StartParam) * Speed / _followSpline.Length;

            if (!ReachedEnd && (Mathf.Abs(StartParam - _passedTime) >= Mathf.Abs(StartParam - EndParam)))
            {
                ReachedEnd = true;
            }

            var param = WrapValue(_passedTime, StartParam, EndParam, wrapMode);

            if (FollowRotation)
            {
                transform.rotation = _followSpline.GetOrientationOnSpline(WrapValue(_passedTime, StartParam, EndParam, wrapMode));
            }

            // Places the object on the spline, shifted against its own right axis by half the
            // spline's custom value at that parameter.
            transform.position = _followSpline.GetPositionOnSpline(param) - transform.right * _followSpline.GetCustomValueOnSpline(param) * 0.5f;

        }

        float WrapValue(float v, float start, float end, WrapMode wMode)
        {
            // Once and ClampForever stop at the span's ends; Loop and Default repeat in the travel
            // direction, e.g. StartParam 0.2, EndParam 1, v 1.1 gives 0.2 + Repeat(0.9, 0.8) =
            // 0.3; PingPong bounces; other modes return v.
            switch (wMode)
            {
                case WrapMode.ClampForever:
                case WrapMode.Once:
                    return Mathf.Clamp(v, Mathf.Min(StartParam, EndParam), Mathf.Max(StartParam, EndParam));
                    
                case WrapMode.Default:
                case WrapMode.Loop:
                    return StartParam + Mathf.Sign(EndParam - StartParam) * Mathf.Repeat((v - StartParam) * Mathf.Sign(EndParam - StartParam), Mathf.Abs(EndParam - StartParam));
                    
                case WrapMode.PingPong:
                    return StartParam + Mathf.Sign(EndParam - StartParam) * Mathf.PingPong((v - StartParam) * Mathf.Sign(EndParam - StartParam), Mathf.Abs(EndParam - StartParam));
                    
                default:
                    return v;     
            }
        }

        /// <summary>
        /// Only swaps the reference: no collision toggling, no restart, and current parameters are
        /// kept.
        /// </summary>
        public void SetFollowSpline(Spline followSpline)
        {
            _followSpline = followSpline;
        }
        
        private void OnDrawGizmos()
        {
            VisualLinkManager.DrawInputTrigger(StartTrigger, this);
            VisualLinkManager.DrawInputTrigger(StopTrigger, this);
        }
    }
}
