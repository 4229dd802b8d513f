/*
 * Damages and squishes the player when this trigger comes down onto them while they stand on the
 * ground, then releases them after a hold time. Trigger enter and stay callbacks both go through
 * HandleTrigger, which filters by tag, by the trigger's smoothed height and by the player's move
 * state before calling BeginCrush. Update smooths the trigger's position every frame and calls
 * EndCrush once the hold time has passed. The _crushing flag is shared by these methods: while it
 * is set, further contacts only extend the end time and send no new damage.
 */
using UnityEngine;
using Melbetix.SuperLucky.Gameplay.Player;
using Melbetix.SuperLucky.Interactions;

namespace Melbetix.SuperLucky.Gameplay.Obstacles
{
    public class CrushOnTrigger : MonoBehaviour
    {
        /// <summary>
        /// Number of frames Update smooths over: each frame _lastPosition closes one tenth of its
        /// remaining gap to the current position.
        /// </summary>
        private const int AveragingSamples = 10;

        /// <summary>
        /// Lagging copy of the trigger's position; HandleTrigger compares its y with the current y
        /// to tell whether the trigger is rising.
        /// </summary>
        private Vector3 _lastPosition;

        [SerializeField]
        private float _crushHoldDuration = 0.5f;

        /// <summary>
        /// Time.time after which Update ends the active crush.
        /// </summary>
        private float _crushEndTime;

        private bool _crushing;

        private void BeginCrush()
        {
            if (PlayerController.Instance == null)
            {
                return;
            }

            if (_crushing)
            {
                // While a crush is already running, only the release time moves later, so a player
                // held in the trigger stays squished without taking repeated damage.
                _crushEndTime = Time.time + _crushHoldDuration;
            }
            else
            {
                _crushing = true;
                _crushEndTime = Time.time + _crushHoldDuration;

                PlayerController player = PlayerController.Instance;

                player.Events.SendEvent(new DamageInteractionEvent(this));

                // When Squish returns true, the player is moved back to their last ground contact
                // position.
                if (player.Squish(this))
                {
                    player.transform.position = PlayerController.Instance.LastGroundContactPosition;
                }

            }
        }

        private void EndCrush()
        {
            if (_crushing == false)
            {
                return;
            }

            // The flag is cleared before the null check, so the crush ends even when no player
            // instance exists.
            _crushing = false;

            if (PlayerController.Instance == null)
            {
                return;
            }

            PlayerController.Instance.Unsquish(this);
        }

        private void HandleTrigger(Collider hitCollider)
        {
            if (!hitCollider.CompareTag("Player"))
            {
                return;
            }

            //Don't start a new crush if the player was already below this trigger
            if (!_crushing && _lastPosition.y < transform.position.y)
            {
                return;
            }

            //Don't start a new crush unless the player is grounded.
            PlayerController playerController = hitCollider.GetComponentInParent<PlayerController>();

            // While crushing, any move state keeps the crush going; only a new crush needs the
            // player to be Grounded.
            if (playerController == null || (!_crushing && playerController.MoveState != PlayerMoveState.Grounded))
            {
                return;
            }

            BeginCrush();
        }

        private void OnTriggerEnter(Collider hitCollider)
        {
            HandleTrigger(hitCollider);
        }

        private void OnTriggerStay(Collider hitCollider)
        {
            HandleTrigger(hitCollider);
        }

        private void Start()
        {
            _lastPosition = transform.position;
        }

        private void Update()
        {
            //Average out the position of this trigger so we have a velocity to work off of
            _lastPosition += (transform.position - _lastPosition) / AveragingSamples;

            // Each accepted stay contact pushes _crushEndTime forward, so release comes
            // _crushHoldDuration (0.5 s by default) after the last contact.
            if (_crushing && Time.time > _crushEndTime)
            {
                EndCrush();
            }
        }

        private void OnDrawGizmos()
        {
            // Red marks the smoothed position and green the current one, so the lag between them
            // shows the trigger's motion.
            Gizmos.color = Color.red;
            Gizmos.DrawWireSphere(_lastPosition, 0.1f);

            Gizmos.color = Color.green;
            Gizmos.DrawWireSphere(transform.position, 0.1f);
        }
    }
}
