/*
 * Plays the named effect when a collider tagged Player first touches this object, unless Player
 * contact was last seen within the re-trigger delay.
 */
using UnityEngine;

namespace Melbetix.SuperLucky.Effects
{
    public class PlayEffectOnPlayerCollision: MonoBehaviour
    {
        [SerializeField]
        string _effectToPlay;

        private float _lastTrigger = 0.0f;
        [SerializeField]
        private float _reTriggerDelay = 0.25f;

        void OnCollisionEnter(Collision collision)
        {
            if (collision.collider.CompareTag("Player"))
            {
                if (Time.time > _lastTrigger + _reTriggerDelay)
                    EffectUtil.PlayEffect(this, _effectToPlay);
                _lastTrigger = Time.time;
            }
        }

        void OnCollisionStay(Collision collision)
        {
            if (collision.collider.CompareTag("Player"))
            {
                // Because the timestamp is refreshed during contact, the delay counts from the
                // last touching frame.
                _lastTrigger = Time.time;
            }
        }
    }
}
