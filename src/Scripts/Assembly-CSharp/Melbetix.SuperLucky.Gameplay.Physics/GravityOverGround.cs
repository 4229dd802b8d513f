/*
 * Each physics step casts a ray straight down up to _groundCheckDistance against _layerMask. It
 * sets Modifier on the ensured GravityModifier to 0 or 1 from the result. With _gravityOverGround
 * false the object stops above ground and falls elsewhere. With it true it falls only over ground
 * and stops where none is found. Whenever Modifier is set to 0, the velocity is also cleared on
 * every step, so the object holds still. Nothing changes while the player is holding this object.
 */
using Melbetix.SuperLucky.Gameplay.Player;
using UnityEngine;

namespace Melbetix.SuperLucky.Gameplay.Physics
{
    public class GravityOverGround : MonoBehaviour
    {
        [SerializeField]
        [Tooltip("False: No gravity when near ground. True: Only gravity when near ground.")]
        private bool _gravityOverGround;

        [SerializeField]
        private float _groundCheckDistance = 2f;

        [SerializeField]
        private LayerMask _layerMask;

        private GravityModifier _gravityModifier;
        private Rigidbody _rigidbody;

        private void Start()
        {
            _gravityModifier = HelperFunctions.EnsureComponent<GravityModifier>(this);
            _rigidbody = GetComponent<Rigidbody>();
        }

        private void FixedUpdate()
        {
            var player = PlayerController.Instance;
            // Unity's bool conversion of objects treats destroyed ones as false, so a missing
            // player or held object counts as not picked up.
            var isPickedUp = player && player.PickedUpObject && player.PickedUpObject.gameObject == gameObject;

            if (isPickedUp) 
                return;

            RaycastHit hitInfo;
            var hit = UnityEngine.Physics.Raycast(transform.position, Vector3.down, out hitInfo, _groundCheckDistance, _layerMask);

            if (!_gravityOverGround)
            {
                if (hit)
                {
                    _gravityModifier.Modifier = 0;
                    if (_rigidbody)
                    {
                        _rigidbody.velocity = Vector3.zero;
                    }
                }
                else
                {
                    _gravityModifier.Modifier = 1;
                }
            }
            else
            {
                if (hit)
                {
                    _gravityModifier.Modifier = 1;
                }
                else
                {
                    _gravityModifier.Modifier = 0;
                    if (_rigidbody)
                    {
                        _rigidbody.velocity = Vector3.zero;
                    }
                }
            }
        }
    }
}
