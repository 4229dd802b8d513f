/*
 * Moves a flipping platform along its local z axis one step per flip, in step with its Animator.
 * MoveFoldingPlatform shifts the transform by the scaled move distance in the current direction
 * and counts loops; once LoopCount is reached with ShouldReverse set, it swaps the StartReverse
 * and EndReverse bools and flips the direction. StopFlipping and StartFlipping set the "Stop!"
 * bool that MoveFoldingPlatform checks before moving. Each shift turns the two block colliders off
 * until after the next physics step.
 */
using System.Collections;
using UnityEngine;

namespace Melbetix.Assets.SuperLucky.Gameplay.Platforms
{
    
    public class FoldingPlatformTurnover : MonoBehaviour {

        [SerializeField]
        private bool WaitForPlayer = true, LoopForever;
        [SerializeField]
        private int LoopCount = 10;
        [SerializeField]
        private bool ShouldReverse;

        [SerializeField]
        private float PlaybackSpeed = 1f;

        [SerializeField]
        private Collider TopBlockCollider, BottomBlockCollider;

        private int _currentLoop;

        private Animator _myAnimator;


        /// <summary>
        /// The initializer reads the static value 4.5; Start replaces it with the scale-adjusted
        /// distance.
        /// </summary>
        private float _trueMoveDistance = _moveDistance;

        /// <summary>
        /// Static, so every instance shares it; the gizmo also uses it for its line length.
        /// </summary>
        private static float _moveDistance = 4.5f;
        private int _direction = 1;

        void Start() 
        {
            _myAnimator = this.gameObject.GetComponent<Animator>();

            // For example a local z scale of 2 gives 9 units per step.
            _trueMoveDistance = _moveDistance * this.transform.localScale.z;

            StartAnimating();
        }

        /// <summary>
        /// On first activation OnEnable runs before Start, when _myAnimator is still null, so this
        /// call does nothing; later re-enables restart the animation.
        /// </summary>
        void OnEnable()
        {
            StartAnimating();
        }

        void StartAnimating()
        {
            if(_myAnimator != null)
            {
                if(!WaitForPlayer)
                {
                    _myAnimator.SetTrigger("StartAnimating");
                }
                    
                _myAnimator.speed = PlaybackSpeed;
            }
        }

        public void MoveFoldingPlatform()
        {
            // A set "Stop!" bool skips the move, but the loop counter below still advances.
            if (!_myAnimator.GetBool("Stop!"))
                MovePlatformPivot();

            if(_myAnimator != null)
            {
                // The pre-increment means that with LoopCount 10 the tenth call reaches 10,
                // reverses, and resets the count to 0.
                if ((++_currentLoop) >= LoopCount && ShouldReverse)
                {
                    // Direction 1 is forward: leaving forward sets StartReverse, and returning
                    // sets EndReverse and also retriggers StartAnimating.
                    if (_direction == 1)
                    {
                        _myAnimator.SetBool("StartReverse", true);
                        _myAnimator.SetBool("EndReverse", false);
                    }
                    else
                    {
                        _myAnimator.SetBool("EndReverse", true);
                        _myAnimator.SetBool("StartReverse", false);
                        _myAnimator.SetTrigger("StartAnimating");
                    }

                    _currentLoop = 0;
                    _direction *= -1;
                }
            }
            
        }

        public void StopFlipping()
        {
            // Only acts on the last step before a reversal, e.g. when _currentLoop is 9 with
            // LoopCount 10. Without ShouldReverse it also fires StopAnimating and makes one final
            // pivot move.
            if (_myAnimator != null && _currentLoop == (LoopCount - 1))
            {
                _myAnimator.SetBool("Stop!", true);

                if (!ShouldReverse)
                {
                    _myAnimator.SetTrigger("StopAnimating");
                    MovePlatformPivot();
                }
            }
        }

        public void StartFlipping()
        {
            if(_myAnimator != null)
            {
                _myAnimator.SetBool("Stop!", false);
            }
        }

        void MovePlatformPivot()
        {
            ActivateCollision(false);

            Vector3 newPos = this.transform.localPosition;

            newPos.z += _trueMoveDistance * _direction;

            this.transform.localPosition = newPos;

            // The colliders stay off across the teleport and come back only after the next physics
            // step.
            StartCoroutine(WaitToReactivate(true));
        }

        IEnumerator WaitToReactivate(bool activate)
        {
            yield return new WaitForFixedUpdate();
            ActivateCollision(activate);
        }
        void ActivateCollision(bool activate)
        {
            this.TopBlockCollider.enabled = activate;
            this.BottomBlockCollider.enabled = activate;
        }

        void OnDrawGizmos()
        {
            if (!LoopForever)
            {
                Vector3 end = Vector3.zero;
                float zmove = (_moveDistance * this.transform.localScale.z);

                // With a z scale of 1 and LoopCount 10 the line is 4.5 * 10 = 45 units along local
                // z.
                end.z = zmove * (LoopCount);

                Gizmos.color = Color.yellow;
                Gizmos.matrix = this.transform.localToWorldMatrix;
                Gizmos.DrawLine(Vector3.zero, end);
            }
        }
    }
}
