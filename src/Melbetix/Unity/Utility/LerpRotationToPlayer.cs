/*
 * Each frame it waits out the delay, drops the height difference when LockVertical is set, skips a
 * player who is almost on top of it or beyond SeekDistance, then slerps part of the way toward
 * facing them.
 */
using Melbetix.SuperLucky.Gameplay.Player;
using UnityEngine;

namespace Melbetix.Unity.Utility
{
    // Turns its object toward the player (within SeekDistance, after a delay) at LerpSpeed, optionally only about the vertical axis.
    public class LerpRotationToPlayer : MonoBehaviour
    {
        public float LerpSpeed = 2f;
        public float SeekDistance = 10f;
        public bool LockVertical = true;
        public float Delay;
        /// <summary>
        /// Set only by SetValues; without that call it stays 0, so Delay counts from the start of
        /// play.
        /// </summary>
        private float _startTime;

        public void SetValues(float lerpSpeed, float seekDistance, bool lockVertical, float delay)
        {
            LerpSpeed = lerpSpeed;
            SeekDistance = seekDistance;
            LockVertical = lockVertical;
            Delay = delay;
            _startTime = Time.time;
        }

        private void Update()
        {
            var player = PlayerController.Instance;
            if (player == null || Time.time < _startTime + Delay)
                return;
            var toPlayer = player.transform.position - transform.position;
            if (LockVertical)
                toPlayer.y = 0f;
            // A near-zero vector gives LookRotation no direction. Squares are compared:
            // SeekDistance 10 allows sqrMagnitude up to 100.
            if (toPlayer.sqrMagnitude < 0.0001f || toPlayer.sqrMagnitude > SeekDistance * SeekDistance)
                return;
            // The step is a share of the remaining turn, so turning slows near the end; LerpSpeed
            // 2 at 60 fps is about 3% a frame.
            transform.rotation = Quaternion.Slerp(transform.rotation, Quaternion.LookRotation(toPlayer), LerpSpeed * Time.deltaTime);
        }
    }
}
