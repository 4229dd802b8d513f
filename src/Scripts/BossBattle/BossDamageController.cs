/*
 * Gates hits on a boss: TryDamage sends a configured response to the AnimationActionController
 * fetched in Start, but only while _canTakeDamage is set, which SetCanTakeDamage toggles and
 * OnDamageReady turns back on.
 */
using UnityEngine;
using Melbetix.SuperLucky.Sequences;

namespace Melbetix.SuperLucky.Gameplay.BossBattle
{
    public class BossDamageController : MonoBehaviour
    {
        private AnimationActionController _actionController;

        [SerializeField] private string _reallyTookDamageResponse = "on_damage";

        [SerializeField] private bool _canTakeDamage = true;

        public void SetCanTakeDamage(bool state)
        {
            _canTakeDamage = state;
        }

        public void OnDamageReady()
        {
            _canTakeDamage = true;
        }

        public void TryDamage()
        {
            // The flag is not cleared here, so repeated hits keep responding until something turns
            // damage off.
            if (_canTakeDamage)
            {
                _actionController.RespondTo(_reallyTookDamageResponse);
            }
        }

        private void Start()
        {
            _actionController = GetComponent<AnimationActionController>();
        }

        public void DestroySelf()
        {
            Destroy(this.gameObject);
        }
    }
}
