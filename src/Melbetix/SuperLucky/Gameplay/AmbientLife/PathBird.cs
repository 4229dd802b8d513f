// A bird that flies from perch to perch (BirdPerchPosition), taking a place on a perch that has room and giving it up when it flies on.
using UnityEngine;

namespace Melbetix.SuperLucky.Gameplay.AmbientLife
{
    public class PathBird : MonoBehaviour
    {
        public float Speed = 4f;
        public float PerchTime = 3f;

        private BirdPerchPosition _perch;
        private Vector3 _target;
        private Quaternion _targetRotation;
        private float _waitRemaining;

        /// <summary>
        /// Update runs one phase per frame: counting down while perched, choosing a perch when it
        /// has none, otherwise flying toward the chosen perch.
        /// </summary>
        private void Update()
        {
            if (_waitRemaining > 0f)
            {
                _waitRemaining -= Time.deltaTime;
                if (_waitRemaining <= 0f)
                {
                    // Giving up the place before clearing _perch lets the next frame choose a new
                    // perch, possibly the same one.
                    _perch.RemoveBird(this);
                    _perch = null;
                }
                return;
            }

            if (_perch == null)
            {
                FlyToNextPerch();
                return;
            }

            transform.position = Vector3.MoveTowards(transform.position, _target, Speed * Time.deltaTime);
            // Arrival is a squared-distance test, so within 0.01 units the bird snaps to the perch
            // rotation and begins waiting.
            if ((transform.position - _target).sqrMagnitude < 0.0001f)
            {
                transform.rotation = _targetRotation;
                // The floor keeps the wait above zero; with PerchTime 0 the bird would otherwise
                // stay in the arrival branch and never leave its perch.
                _waitRemaining = Mathf.Max(PerchTime, 0.001f);
            }
        }

        private void FlyToNextPerch()
        {
            int count = BirdPerchPosition.PerchCount;
            if (count == 0)
                return;

            // Starting at a random index and wrapping checks each perch once: with count 4 and
            // start 2 the order is 2, 3, 0, 1. If none has room, _perch stays null and the search
            // repeats next frame.
            int start = Random.Range(0, count);
            for (int i = 0; i < count; i++)
            {
                BirdPerchPosition perch = BirdPerchPosition.GetPerch((start + i) % count);
                if (perch != null && perch.CanAcceptBirds)
                {
                    _perch = perch;
                    perch.AddBird(this);
                    perch.GetPosition(out _target, out _targetRotation);
                    return;
                }
            }
        }
    }
}
