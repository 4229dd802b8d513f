/*
 * Plays a LaserSequence by stepping through its keyframes, spending _keyFrameDuration seconds on
 * each. Entering a keyframe pushes its laser and meta masks to the spawner and _setMaskAction, and
 * caches the previous, next and one-after-next keyframes to work out how strongly to ease in and
 * out of the current segment. While playing, Update interpolates between the current and next
 * keyframe and places _toMove inside the rail box set by _railOrigin, _railSize and _railOffset. A
 * non-looping sequence that runs out sets IsDone and sends the completion trigger; a looping one
 * wraps to frame 0.
 */
using Melbetix.SuperLucky.EditorHelpers;
using Melbetix.Unity.Events;
using Melbetix.Unity.Utility;
using UnityEngine;
using UnityEngine.Events;

namespace Melbetix.SuperLucky.Gameplay.Obstacles.Lasers
{
    public class LaserSequencePlayer : MonoBehaviour
    {
        /// <summary>
        /// The change in per-keyframe position step, in rail units, that counts as a full ease
        /// (softness 1).
        /// </summary>
        private const float PositionalSoftness = 0.5f;
        /// <summary>
        /// The change in per-keyframe rotation step, in degrees, that counts as a full ease.
        /// </summary>
        private const float RotationalSoftness = 45f;
        
        /// <summary>
        /// Serialized so playback can be switched on from the inspector without calling Play.
        /// </summary>
        [SerializeField] private bool _isPlaying = false;

        [SerializeField]
        private Transform _railOrigin;
        [SerializeField] private Vector3 _railOffset;
        [SerializeField] private Vector3 _railSize = Vector3.one;
        
        [SerializeField] private LaserSequence _activeSequence;
        
        [SerializeField] 
        private float _keyFrameDuration = 1f;

        /// <summary>
        /// Name sent through SharedTrigger when the sequence finishes, or at once when no sequence
        /// is set.
        /// </summary>
        [SerializeField, SharedTrigger(VisualLinkType.Trigger, true)] 
        private string _triggerOnComplete;

        [SerializeField] private bool _loop;

        [SerializeField] private LaserEmitterSpawner _spawner;
        [SerializeField] private Transform _toMove;
        
        /// <summary>
        /// Receives the laser mask each time a keyframe is entered, together with the spawner.
        /// </summary>
        [SerializeField] private UnityEvent<int> _setMaskAction;

        /// <summary>
        /// Seconds spent in the current keyframe. The leftover past _keyFrameDuration carries into
        /// the next keyframe.
        /// </summary>
        private float _currentFrameTime;
        private int _currentFrame;
        
        
        /// <summary>
        /// Neighbour keyframes cached by GoToFrame. Next and next-next are null past the end of a
        /// non-looping sequence, and previous is null at frame 0 unless looping with more than one
        /// keyframe.
        /// </summary>
        private LaserSequence.Keyframe _currentKeyframe;
        private LaserSequence.Keyframe _nextKeyframe;
        private LaserSequence.Keyframe _nextNextKeyframe;
        private LaserSequence.Keyframe _previousKeyFrame;

        /// <summary>
        /// Easing weights for the start and end of the current segment: 0 gives straight-through
        /// motion, 1 a full ease. Mathf.Lerp in GetCurveRatio clamps them, so values above 1 act as
        /// 1.
        /// </summary>
        private float _startPositionCurveSoftness;
        private float _endPositionCurveSoftness;
        private float _startRotationCurveSoftness;
        private float _endRotationCurveSoftness;

        public bool IsDone { get; private set; }
        
        public void Play()
        {
            _isPlaying = true;
            IsDone = false;
        }

        public void Stop()
        {
            _isPlaying = false;
        }

        public void SetSequence(LaserSequence sequence)
        {
            IsDone = false;
            _activeSequence = sequence;
            // Starting the new sequence from zero time at its first keyframe; playback itself is
            // started only by Play.
            _currentFrameTime = 0;

            GoToFrame(0);
        }

        /// <summary>
        /// Get the one time delta of rotation, accounts for wrapping
        /// between 360 -> 0.
        /// </summary>
        private static float GetRotationDelta(float current, float target)
        {
            // C#'s % keeps the sign of the dividend, so -30 % 360 is -30; adding 360 gives 330 and
            // keeps both angles in 0..360.
            current %= 360;
            if (current < 0)
                current += 360;
            
            target %= 360;
            if (target < 0)
                target += 360;

            var delta = target - current;
            // A difference beyond half a turn is taken the other way round: from 350 to 10 the raw
            // -340 becomes +20.
            if (Mathf.Abs(delta) > 180f)
            {
                if (delta > 0)
                {
                    delta -= 360;
                }
                else
                {
                    delta += 360;
                }
            }

            return delta;
        }
        
        private static float CalculateCurveSoftness(float a, float b, float c,
            float magnitudeForOne = PositionalSoftness,
            bool isAngle = false)
        {
            // Softness is the size of the change between step A→B and step B→C, divided by
            // magnitudeForOne. Positions 0, 1, 2 give steps 1 and 1, so softness is 0 and there is
            // no ease through B. Positions 0, 1, 1 give steps 1 and 0, so softness is 1 / 0.5 = 2.
            float velocityAToB;
            float velocityBToC;
            if (isAngle)
            {
                velocityAToB = GetRotationDelta(a, b);
                velocityBToC = GetRotationDelta(b, c);
            }
            else
            {
                velocityAToB = b - a;
                velocityBToC = c - b;
            }
            
            float dVelocity;
            if (isAngle)
            {
                // For angles the step change is wrapped too, so steps of 170 and -170 count as a
                // 20 degree change, not 340.
                dVelocity = GetRotationDelta(velocityAToB, velocityBToC);
            }
            else
            {
                dVelocity = velocityBToC - velocityAToB;
            }

            float normalized = Mathf.Abs(dVelocity) / magnitudeForOne;
            return Mathf.Max(0f, normalized);
        }
        
        private static float CalculateVectorCurveSoftness(Vector3 a, Vector3 b, Vector3 c, 
            float magnitudeForOne = PositionalSoftness,
            bool isAngle = false)
        {
            // The axis with the sharpest change sets the softness for the whole vector.
            return Mathf.Max(
                Mathf.Max(
                    CalculateCurveSoftness(a.x, b.x, c.x, magnitudeForOne, isAngle),
                     CalculateCurveSoftness(a.y, b.y, c.y, magnitudeForOne, isAngle)),
                CalculateCurveSoftness(a.z, b.z, c.z, magnitudeForOne, isAngle));
        }

        private static float GetCurveRatio(float ratio, 
                float startIntensity,
                float endIntensity)
        {
            // Each intensity blends the plain ratio toward the MathUtility start or stop curve.
            // The two results are weighted by 1 - ratio and ratio, so the start intensity matters
            // most early in the segment and the end intensity near its finish. With both
            // intensities 0 the result is ratio·(1 - ratio) + ratio·ratio = ratio, which is plain
            // linear motion.
            float startCurveRatio = MathUtility.SineStartCurve(ratio);
            float curveAdjustedForStart = Mathf.Lerp(ratio, startCurveRatio, startIntensity);

            float inverseRatio = 1 - ratio;
            float stopCurveRatio = MathUtility.SineStopCurve(ratio);
            float curveAdjustedForStop = Mathf.Lerp(ratio, stopCurveRatio, endIntensity);
            
            return curveAdjustedForStart * inverseRatio + curveAdjustedForStop * ratio;
        }
        
        private int GetFrameIndex(int frame)
        {
            if (_loop)
            {
                // With looping, indices wrap, so frame 4 of 3 keyframes maps to 1. Without looping
                // the index is returned as is and may reach KeyFrameCount, which callers treat as
                // "no further keyframe".
                return frame % _activeSequence.KeyFrameCount;
            }

            return frame;
        }

        private void GoToFrame(int frame)
        {
            if (_activeSequence == null)
            {
                // A null sequence counts as finished at once, and the completion trigger is still
                // sent.
                IsDone = true;
                SharedTrigger.Send(this, _triggerOnComplete, gameObject, ClockworkTriggerType.Manual);
                return;
            }

            if (frame >= _activeSequence.KeyFrameCount)
            {
                if (_loop)
                {
                    // Wraps by one sequence length. DoKeyFrameUpdate advances one frame at a time,
                    // so the frame it passes is at most KeyFrameCount.
                    frame -= _activeSequence.KeyFrameCount;
                }
                else
                {
                    // The cached keyframes keep their values. The last keyframe has no next one,
                    // so DoKeyFrameUpdate leaves _toMove at the final pose.
                    IsDone = true;
                    SharedTrigger.Send(this, _triggerOnComplete, gameObject, ClockworkTriggerType.Manual);
                    return;
                }
            }
            
            // At frame 0 of a looping sequence the previous keyframe is the last one, so easing at
            // the start of the loop reflects the motion coming round from the end.
            _previousKeyFrame = frame > 0 ? _activeSequence.GetFrame(GetFrameIndex(frame - 1)) :
                (_loop && _activeSequence.KeyFrameCount > 1 
                    ? _activeSequence.GetFrame(GetFrameIndex(_activeSequence.KeyFrameCount - 1)) :
                    null);
            
            _currentFrame = frame;
            _currentKeyframe = _activeSequence.GetFrame(frame);

            // With three keyframes at frame 2, looping gives next 0 and next-next 1. Without
            // looping the index is 3, so both are null and the pose stays on this keyframe.
            int nextFrameIndex = GetFrameIndex(frame+1);
            if (nextFrameIndex < _activeSequence.KeyFrameCount)
            {
                _nextKeyframe = _activeSequence.GetFrame(nextFrameIndex);

                nextFrameIndex = GetFrameIndex(nextFrameIndex+1);
                _nextNextKeyframe = nextFrameIndex < _activeSequence.KeyFrameCount 
                    ? _activeSequence.GetFrame(nextFrameIndex) : null;
            }
            else
            {
                _nextKeyframe = null;
                _nextNextKeyframe = null;
            }
            
            int laserMask;
            int metaMask;
            if (_currentKeyframe != null)
            {
                laserMask = _currentKeyframe.LaserMask;
                metaMask = _currentKeyframe.MetaMask;
            }
            else
            {
                // A null keyframe entry applies masks of 0.
                laserMask = metaMask = 0;
            }

            if (_spawner != null)
            {
                // Masks are applied on every keyframe entry, including frame 0 from Start, so the
                // lasers match the first keyframe before Play is called.
                _spawner.SetMetaMask(metaMask);
                _spawner.SetLaserMask(laserMask);
            }

            _setMaskAction?.Invoke(laserMask);

            // A missing neighbour gives softness 1, so motion eases fully out of the first
            // keyframe and into the last. With no next keyframe there is no segment to
            // interpolate, and all four weights are 1.
            if (_currentKeyframe != null && _nextKeyframe != null)
            {
                if (_previousKeyFrame != null)
                {
                    _startPositionCurveSoftness = CalculateVectorCurveSoftness(_previousKeyFrame.RailPosition, _currentKeyframe.RailPosition, _nextKeyframe.RailPosition);
                    _startRotationCurveSoftness = CalculateVectorCurveSoftness(_previousKeyFrame.RailRotation, _currentKeyframe.RailRotation, _nextKeyframe.RailRotation, RotationalSoftness, true);
                }
                else
                {
                    _startPositionCurveSoftness = _startRotationCurveSoftness = 1;    
                }
                
                if (_nextNextKeyframe != null)
                {
                    _endPositionCurveSoftness = CalculateVectorCurveSoftness(_currentKeyframe.RailPosition, _nextKeyframe.RailPosition, _nextNextKeyframe.RailPosition);
                    _endRotationCurveSoftness = CalculateVectorCurveSoftness(_currentKeyframe.RailRotation, _nextKeyframe.RailRotation, _nextNextKeyframe.RailRotation, RotationalSoftness, true);
                }
                else
                {
                    _endPositionCurveSoftness = _endRotationCurveSoftness = 1;    
                }
            }
            else
            {
                _startPositionCurveSoftness = _endPositionCurveSoftness = 1;
                _startRotationCurveSoftness = _endRotationCurveSoftness = 1;
            }

            // Cleared here because a valid keyframe was entered, even if an earlier call had
            // finished the sequence.
            IsDone = false;
        }

        private void Start()
        {
            // Applies the first keyframe when the scene starts; with no sequence assigned, this
            // reports done and sends the completion trigger.
            GoToFrame(0);
        }

        private void DoKeyFrameUpdate()
        {
            _currentFrameTime += Time.deltaTime;
            // Only one keyframe is advanced per frame, and the overshoot is kept so timing doesn't
            // drift: with a 1 s duration, reaching 1.03 s moves on with 0.03 s already spent.
            if (_currentFrameTime > _keyFrameDuration)
            {
                _currentFrameTime -= _keyFrameDuration;
                ++_currentFrame;
                GoToFrame(_currentFrame);
            }
            
            if (_currentKeyframe == null || _toMove == null || _railOrigin == null)
                return;

            var sequencePosition = _currentKeyframe.RailPosition;
            var sequenceRotation = Quaternion.Euler(_currentKeyframe.RailRotation);

            if (_nextKeyframe != null)
            {
                // Clamped so that time left over after a large delta can't carry the pose past the
                // next keyframe.
                float timeRatio = Mathf.Clamp01(_currentFrameTime / _keyFrameDuration);
                
                // positional/rotational curve suppression.
                float positionRatio = GetCurveRatio(timeRatio, _startPositionCurveSoftness, _endPositionCurveSoftness);
                float rotationRatio = GetCurveRatio(timeRatio, _startRotationCurveSoftness, _endRotationCurveSoftness);

                sequencePosition = Vector3.Lerp(sequencePosition, _nextKeyframe.RailPosition, positionRatio);
                // Euler angles are turned into quaternions before blending, so the rotation
                // follows the quaternion path between the two orientations rather than blending
                // each angle separately.
                sequenceRotation = Quaternion.Lerp(sequenceRotation, Quaternion.Euler(_nextKeyframe.RailRotation), rotationRatio);
            }
            
            // The rail position is scaled per axis by _railSize, shifted by _railOffset and then
            // taken through _railOrigin's transform. With size (4, 2, 6), offset (-2, 0, 0) and
            // rail position (0.5, 0, 1), the local point is (0, 0, 6).
            _toMove.position = _railOrigin.TransformPoint(Vector3.Scale(sequencePosition, _railSize) +
                                                           _railOffset);
            // The keyframe rotation is applied relative to the rail origin's orientation.
            _toMove.rotation = _railOrigin.rotation * sequenceRotation;
        }

        private void Update()
        {
            // Stop only clears _isPlaying without rewinding, so a later Play resumes from the
            // current frame and time.
            if (!_isPlaying || IsDone)
                return;

            DoKeyFrameUpdate();
        }

        private void Reset()
        {
            // Called by the Unity editor when the component is added or reset. It fills an unset
            // rail origin, spawner and moved transform from this object and its children.
            if (_railOrigin == null)
            {
                _railOrigin = transform;
            }

            if (_spawner == null)
            {
                _spawner = GetComponentInChildren<LaserEmitterSpawner>();
            }

            if (_toMove == null && _spawner != null)
            {
                _toMove = _spawner.transform;
            }
        }
        
        private void OnDrawGizmos()
        {
            VisualLinkManager.DrawOutputTrigger(_triggerOnComplete, this);
        }

        private void OnDrawGizmosSelected()
        {
            if (_railOrigin == null)
                return;

            // In the rail origin's space the box spans _railOffset to _railOffset + _railSize,
            // which is where rail positions from 0 to 1 on each axis end up.
            Gizmos.matrix = _railOrigin.localToWorldMatrix;
            Gizmos.DrawWireCube(_railOffset + _railSize * 0.5f, _railSize);
        }
    }
}
