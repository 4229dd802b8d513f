/*
 * Plays the effect named in the Inspector through EffectUtil when PlayTheEffect is called.
 */
using UnityEngine;

namespace Melbetix.SuperLucky.Effects
{
    public class PlayEffect : MonoBehaviour
    {
        [SerializeField]
        string _effectToPlay;

        public void PlayTheEffect()
        {
            EffectUtil.PlayEffect(this, _effectToPlay);
        }
    }
}
