using UnityEngine;

namespace Melbetix.SuperLucky.Gameplay.Minigames.Marble
{
    // The marble of the ball minigames: a rolling rigidbody that sockets catch and launch, and that counts as
    // the player for triggers. The tilting board of its minigame is told which marble it carries.
    [RequireComponent(typeof(Rigidbody))]
    public class MarbleController : MonoBehaviour
    {
        public float Radius = 0.5f;

        public Rigidbody Body { get; private set; }
        public bool WasLaunched { get; private set; }

        private void Awake()
        {
            Body = GetComponent<Rigidbody>();
        }

        private void Start()
        {
            var board = FindObjectOfType<Platforms.BallPlayerBoard>();
            if (board != null)
            {
                board.SetMarble(this);
            }
        }

        public bool GetIsValid()
        {
            return this != null && isActiveAndEnabled && Body != null;
        }

        public void NotifyLaunch()
        {
            WasLaunched = true;
        }
    }
}
