/*
 * Makes a companion fly to the player's perch point, latch onto it, and allow gliding only while
 * latched. Update moves through three flag states: requesting the perch, waiting until the
 * companion is close enough and the player is not gliding, then holding it at the perch.
 * DetachCompanion leaves every branch of Update inactive, so the companion stays free.
 */
using Melbetix.SuperLucky.Gameplay.Player;
using UnityEngine;

namespace Melbetix.SuperLucky.Gameplay.Npc.Companion
{
    [RequireComponent(typeof(CompanionFollowPlayerElement))]
    public class CompanionGlide : NPCModifier
    {
        private Transform _playerHeadTransform;
        private bool _isTryingToLatch;
        private bool _isInLatchPosition;
        private bool _isInFlight;
        private bool _isDetached;
        private CompanionElement _companion;
        /// <summary>
        /// Squared distance, so the latch radius is about 0.22 units, since 0.22 × 0.22 ≈ 0.05.
        /// </summary>
        private float _sqrMagCloseEnough = 0.05f;
        
        private void Start()
        {
            _playerHeadTransform = PlayerController.Instance.VisualController.PerchTransform;
            _companion = GetComponent<CompanionElement>();
            // Leaving the player turns the companion into a reward.
            _companion.OnLeavingPlayer += _companion.TurnIntoReward;
        }

        private void Update()
        {
            _isInFlight = PlayerController.Instance.ControllerState == PlayerControllerState.Gliding;
            
            // Runs every frame until the perch transform exists, because PerchOnPlayerHead sets no
            // flag while it is null.
            if (!_isTryingToLatch && !_isInLatchPosition && !_isDetached)
            {
                PerchOnPlayerHead();

            }
            else if (_isTryingToLatch && !_isInFlight && !_isInLatchPosition)
            {
                // Nothing happens while the player glides, so latching can only finish on the
                // ground.
                if (_playerHeadTransform != null)
                {
                    if ((transform.position - _playerHeadTransform.position).sqrMagnitude < _sqrMagCloseEnough)
                    {

                        _isInLatchPosition = true;
                        NPC.Target = gameObject;
                        transform.parent = _playerHeadTransform;
                        transform.position = _playerHeadTransform.position;
                        transform.rotation = PlayerController.Instance.gameObject.transform.rotation;
                        // Gliding is only enabled here, after the companion is parented to the
                        // perch.
                        PlayerController.Instance.CanGlide = true;

                    }

                }
            }
            else if (_isInLatchPosition)
            {
                // Re-snaps only after drifting beyond the latch radius, not every frame.
                if ((_playerHeadTransform.position - transform.position).sqrMagnitude > _sqrMagCloseEnough)
                {
                    transform.position = _playerHeadTransform.position;
                    transform.rotation = Quaternion.LookRotation(PlayerController.Instance.gameObject.transform.forward, Vector3.up);
                }
            }
        }
        
        public void DetachCompanion()
        {
            NPC.Target = GetComponent<CompanionElement>().CompanionAnchor;
            _isInLatchPosition = false;
            _isTryingToLatch = false;
            // With this flag set and the others cleared, no branch of Update runs, so the
            // companion never re-perches.
            _isDetached = true;
            PlayerController.Instance.CanGlide = false;
            transform.parent = null;
        }

        public void PerchOnPlayerHead()
        {
            if (_playerHeadTransform != null)
            {
                _isTryingToLatch = true;
                NPC.Target = _playerHeadTransform.gameObject;

            }
        }
    }
}
