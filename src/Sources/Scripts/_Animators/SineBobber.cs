/*
 * Bobs an object up and down on a sine wave driven by the base class's simulation time, and plays
 * optional effects when the motion changes direction. Start records the base position and an
 * optional random phase. Each Simulate step either nudges the transform's height or moves the
 * rigidbody to the base position plus the sine offset. It then checks the cosine to find turning
 * points.
 */
using UnityEngine;

namespace Melbetix.SuperLucky.Animators
{
    public class SineBobber : LT.Platform
    {
        public bool AddRandomOffset;
        public Transform EffectAnchor;

        private float _timeOffset;

        public float BobHeight = 1f;
        public float Interval = 1f; //Period = 2pi/Interval
        public string EffectOnMoveUp = string.Empty;
        public string EffectOnMoveDown = string.Empty;
        public float EffectMaximumDistanceToPlay = 30f;

        private bool _movingUp = true;
        private Vector3 _basePosition;

        public bool isAdditive = true;
        
        protected override void Start()
        {
            base.Start();

            _basePosition = this.transform.position;

            if (AddRandomOffset)
                _timeOffset = Random.value * Interval;
        }

        public Vector3 GetYOffset()
        {
            // Uses the same phase as Simulate, so it returns the offset that the non-additive mode
            // places above _basePosition.
            float time = SimTime * Interval + _timeOffset;
            return Vector3.up * Mathf.Sin(time) * BobHeight;
        }

        protected override void Simulate(float deltaTime)
        {
            float time = SimTime * Interval + _timeOffset;

            Vector3 newPos = this.transform.position + Vector3.up * Mathf.Sin(time) * BobHeight;


            if (isAdditive)
            {
                // Since newPos.y minus the current y is exactly sin(time) * BobHeight, this adds
                // that amount times deltaTime to the current height, moving relative to where the
                // object is rather than around _basePosition.
                transform.position = new Vector3(transform.position.x, transform.position.y + (newPos.y - transform.position.y) * deltaTime, transform.position.z);
            }
            else
            {
            
            GetComponent<Rigidbody>().MovePosition(_basePosition + Vector3.up * Mathf.Sin(time) * BobHeight);
            }
            // cos(time) >= 0 marks the rising half of the sine offset. Effects fire only on the
            // step where this flips, and because _movingUp starts true, starting in the falling
            // half triggers once.
            bool movingUp = Mathf.Cos(time) >= 0f;
            if (movingUp != _movingUp)
            {
                _movingUp = movingUp;

                Transform effectAnchor = this.transform;
                if (EffectAnchor != null)
                    effectAnchor = EffectAnchor;

                // _movingUp has already been updated, so a direction change that happens while the
                // anchor is too far from the camera is skipped, not deferred.
                if (HelperFunctions.InRangeOfCamera(effectAnchor, EffectMaximumDistanceToPlay))
                {
                    if (movingUp && !string.IsNullOrEmpty(EffectOnMoveUp))
                        EffectUtil.PlayEffect(effectAnchor, EffectOnMoveUp, true, false);
                    else if (!movingUp && !string.IsNullOrEmpty(EffectOnMoveDown))
                        EffectUtil.PlayEffect(effectAnchor, EffectOnMoveDown, true, false);
                }
            }
        }
    }
}
