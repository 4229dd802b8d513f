/*
 * Ends the balloon dash minigame when something entering its trigger resolves to a
 * BalloonDashController, and exposes ChangeScene to load the configured parent scene.
 */
using UnityEngine;

namespace Melbetix.SuperLucky.Gameplay.Minigames.BalloonDash
{
    public class DisembarkZone : MonoBehaviour
    {
        [Tooltip("This scene will be loaded when minigame ends")]
        [SerializeField]
        private string _parentSceneName = null;

        public void ChangeScene()
        {
            GameHook.Instance.LoadScene(_parentSceneName, GameHook.LoadType.Progress);
        }

        void OnTriggerEnter(Collider other)
        {
            // Colliders that resolve to no controller are ignored.
            BalloonDashController ballonDashController = HelperFunctions.FindComponentUpwards<BalloonDashController>(other);

            if (ballonDashController != null)
            {
                ballonDashController.EndMiniGame();
            }
        }
    }

}
