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
                var _playerGlideMotor = PlayerController.Instance.ActiveMotor as PlayerGlideMotor;
                if(_playerGlideMotor != null)
                {
                    _playerGlideMotor.SetUpwardsGlideAcceleration();
                }
            }
        }

        private void OnTriggerExit(Collider col)
        {
            if (col.IsPlayerCollider())
            {
                var _playerGlideMotor = PlayerController.Instance.ActiveMotor as PlayerGlideMotor;
                if (_playerGlideMotor != null)
                {
                    _playerGlideMotor.SetDownwardsGlideAcceleration();
                }
            }
        }
    }
}
