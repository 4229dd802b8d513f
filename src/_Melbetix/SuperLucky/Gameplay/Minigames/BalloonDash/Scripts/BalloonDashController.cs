using System.Collections;
using Melbetix.SuperLucky.Gameplay.Motors;
using UnityEngine;

namespace Melbetix.SuperLucky.Gameplay.Minigames.BalloonDash
{
    // The player's balloon in the balloon dash minigame: when it reaches the disembark zone the ride ends, the
    // balloon is locked in place and, after a short pause, the zone takes the game back to its parent scene.
    public class BalloonDashController : MonoBehaviour
    {
        [SerializeField]
        private BalloonDashMotor _motor;

        [SerializeField]
        private float _leaveDelay = 2f;

        public bool HasEnded { get; private set; }

        public void EndMiniGame()
        {
            if (HasEnded)
            {
                return;
            }
            HasEnded = true;
            if (_motor == null)
            {
                _motor = GetComponentInChildren<BalloonDashMotor>();
            }
            if (_motor != null)
            {
                _motor.Lock();
            }
            StartCoroutine(LeaveAfterDelay());
        }

        private IEnumerator LeaveAfterDelay()
        {
            yield return new WaitForSeconds(_leaveDelay);
            var zone = FindObjectOfType<DisembarkZone>();
            if (zone != null)
            {
                zone.ChangeScene();
            }
        }
    }
}
