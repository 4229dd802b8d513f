/*
 * Keeps a rigidbody bobbing above ground on the chosen layers. Each physics step casts a ray
 * straight down, up to the hover distance. While ground is in range it weakens the GravityModifier
 * and pushes upward during the rising phase. Hovering is suspended while the player controller
 * holds this object.
 */
using Melbetix.SuperLucky.Effects;
using Melbetix.SuperLucky.Gameplay.Player;
using UnityEngine;

namespace Melbetix.SuperLucky.Gameplay.Physics
{
    public class HoverOverGround : MonoBehaviour
    {
        [SerializeField]
        LayerMask _layerMask;

        Rigidbody _rigidbody;
        GravityModifier _gravityModifier;

        [SerializeField]
        float _hoverDistance = 2.0f;
        [SerializeField]
        float _hoverForce = 100.0f;
        [SerializeField]
        float _varianceDistance = 0.1f;

        bool _rising = true;

        void Start()
        {
            _rigidbody = GetComponent<Rigidbody>();
            if (_rigidbody)
            {
                // Built-in gravity is switched off, and the GravityModifier obtained below has its
                // Modifier set every physics step instead.
                _rigidbody.useGravity = false;
            }
            _gravityModifier = HelperFunctions.EnsureComponent<GravityModifier>(this);
        }

        void FixedUpdate()
        {
            if (_rigidbody == null)
            {
                return;
            }

            bool picked = PlayerController.Instance.PickedUpObject && PlayerController.Instance.PickedUpObject.gameObject == gameObject;
            if (picked)
            {
                return;
            }

            RaycastHit hitInfo;
            bool hit = UnityEngine.Physics.Raycast(transform.position, Vector3.down, out hitInfo, _hoverDistance, _layerMask);
            if (hit)
            {
                _gravityModifier.Modifier = 0.05f;
            }
            else
            {
                _gravityModifier.Modifier = 1.0f;
            }

            // After the ray stops reaching ground, the else branch clears _rising, and pushing
            // resumes only once the hit distance falls to _hoverDistance - _varianceDistance; with
            // the defaults, lift stops above 2.0 and restarts at 1.9 or less.
            if (hit && _rising)
            {
                _rigidbody.AddForce(Vector3.up * _hoverForce, ForceMode.Acceleration);
            }
            else if (hit && !_rising && hitInfo.distance <= _hoverDistance - _varianceDistance)
            {
                _rising = true;
            }
            else
            {
                _rising = false;
            }
        }
    }
}
