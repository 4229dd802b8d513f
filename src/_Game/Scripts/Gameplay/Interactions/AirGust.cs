/*
 * A trigger volume that speeds the player's glide upward while the player's collider stays inside
 * it and switches the glide back to downward acceleration when the player leaves.
 */
using Melbetix.SuperLucky.Extensions;
using Melbetix.SuperLucky.Gameplay.Motors.Player;
using Melbetix.SuperLucky.Gameplay.Player;
using UnityEngine;

namespace Melbetix.SuperLucky.Interactions
{
    public class AirGust : MonoBehaviour
    {
        private void OnTriggerStay(Collider col)
        {
            if(col.IsPlayerCollider())
            {
                // The `as` cast yields null when the active motor is not a glide motor, so other
                // movement modes pass through unaffected.
                var glideMotor = PlayerController.Instance.ActiveMotor as PlayerGlideMotor;
                if(glideMotor != null)
                {
                    glideMotor.SetUpwardsGlideAcceleration();
                }
            }
        }

        private void OnTriggerExit(Collider col)
        {
            if (col.IsPlayerCollider())
            {
                var glideMotor = PlayerController.Instance.ActiveMotor as PlayerGlideMotor;
                if (glideMotor != null)
                {
                    glideMotor.SetDownwardsGlideAcceleration();
                }
            }
        }
    }
}
