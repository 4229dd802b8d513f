using Melbetix.SuperLucky.Events;
using Melbetix.SuperLucky.Gameplay.Player;
using UnityEngine;

namespace Melbetix.SuperLucky.Gameplay.Context
{
    // Shows the context button of something Lucky can interact with (a fox hole, a door) while Lucky is within Radius,
    // and hides it when Lucky leaves; DisableButton hides it at once (e.g. when a fox hole closes).
    public class ContextInteractor : MonoBehaviour
    {
        public ContextButton Button;
        public float Radius = 3f;

        private bool _shown;

        private void Update()
        {
            PlayerController player = PlayerController.Instance;
            bool near = player != null && (player.transform.position - transform.position).sqrMagnitude < Radius * Radius;
            if (near != _shown)
            {
                SetShown(near, false);
            }
        }

        public void DisableButton()
        {
            SetShown(false, true);
        }

        private void SetShown(bool shown, bool immediate)
        {
            _shown = shown;
            if (Button != null)
            {
                Button.Events.SendEvent(new ContextButtonEvent(this, shown, immediate));
            }
        }
    }
}
