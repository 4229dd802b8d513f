/*
 * Turns lasers toward the player using an aim point that lags behind and is limited in speed.
 * SetHoming(true) places that aim point beside the player, on a randomly chosen side of x. Each
 * Update then eases the point toward the player, or toward a fixed height above their last ground
 * contact, and points either this transform or every spawned emitter at it. While any spawned
 * LaserEmitter is in its Extending state, the aim point is held still.
 */
using Melbetix.SuperLucky.Gameplay.Player;
using UnityEngine;

namespace Melbetix.SuperLucky.Gameplay.Obstacles.Lasers
{
    public class LaserHomingController : MonoBehaviour
    {
        private Vector3 _currentTarget;
        
        private Vector3 _movePosition;
        private Vector3 _lerpPosition;

        [SerializeField] private bool _onlyTargetGround;
        [SerializeField] private bool _aimEmittersInsteadOfRoot;
        [SerializeField] private float _startAwayDistance;
        [SerializeField] private float _groundOffset = 1;
        [SerializeField] private float _homingSpeed = 5;
        [SerializeField] private float _homingLerpSpeed = 4;
        [SerializeField] private LaserEmitterSpawner _spawner;
        
        private bool _isHoming = false;

        public void SetHoming(bool state)
        {
            if (_isHoming == state)
                return;
            
            _isHoming = state;
            if (_isHoming)
            {
                var position = PlayerController.Instance.transform.position;
                // Random.value > 0.5 picks left or right with roughly equal odds; with a distance
                // of 3 the aim starts 3 units to one side of the player.
                position.x += (Random.value > 0.5f ? 1 : -1) * _startAwayDistance;
                _lerpPosition = _movePosition = position;
            }
        }

        private void AimAt(Vector3 targetPosition)
        {
            if (_aimEmittersInsteadOfRoot)
            {
                for (int i = 0; i < _spawner.EmitterCount; ++i)
                {
                    BaseLaserEmitter spawnedEmitter = _spawner.GetEmitter(i);
                    if (spawnedEmitter == null)
                        continue;
                    
                    spawnedEmitter.transform.LookAt(targetPosition);
                }
            }
            else
            {
                transform.LookAt(targetPosition);
            }
        }
        
        private void Update()
        {
            if (_spawner != null)
            {
                for (int i = 0; i < _spawner.EmitterCount; ++i)
                {
                    var emitter = _spawner.GetEmitter(i) as LaserEmitter;
                    if (emitter == null)
                        continue;
                    
                    if (emitter.State == LaserEmitter.LaserState.Extending)
                    {
                        // stop homing when the laser is turning on.
                        AimAt(_movePosition);
                        // The early return also skips the target and smoothing update, so homing
                        // resumes from the same point afterwards.
                        return;
                    }
                }
            }

            if (PlayerController.Instance != null)
            {
                _currentTarget = PlayerController.Instance.transform.position;
                if (_onlyTargetGround)
                {
                    // Only the height is replaced: x and z still follow the player, while y stays
                    // at the ground contact plus _groundOffset, so jumps don't lift the aim.
                    _currentTarget.y = PlayerController.Instance.LastGroundContactPosition.y + _groundOffset;
                }
            }

            if (_isHoming)
            {
                // Smoothing happens in two stages. The lerp point closes a fraction of the gap
                // each frame, so speed 4 at 0.02 s covers 8%. The aim point then chases it at no
                // more than _homingSpeed units per second, which is 0.1 units per frame for speed
                // 5 at 0.02 s.
                _lerpPosition = Vector3.Lerp(_lerpPosition, _currentTarget, _homingLerpSpeed * Time.deltaTime);
                _movePosition = Vector3.MoveTowards(_movePosition, _lerpPosition, _homingSpeed * Time.deltaTime);
                AimAt(_movePosition);
            }
        }

        public void SetHomingSpeed(float newSpeed)
        {
            _homingSpeed = newSpeed;
        }

        public void SetStartAwayDistance(float newDistance)
        {
            _startAwayDistance = newDistance;
        }

        public void SetHomingLerpSpeed(float newSpeed)
        {
            _homingLerpSpeed = newSpeed;
        }
    }
}
