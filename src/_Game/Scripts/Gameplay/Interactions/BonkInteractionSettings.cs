/*
 * Holds one inspector-serialized boolean, ShouldSplodeSourceOnBonk, which other code can read or
 * overwrite at runtime.
 */
using UnityEngine;

namespace Melbetix.SuperLucky.Interactions
{
    public class BonkInteractionSettings : MonoBehaviour
    {
        [SerializeField]
        private bool _shouldSplodeSourceOnBonk;

        public bool ShouldSplodeSourceOnBonk { get { return _shouldSplodeSourceOnBonk; } set { _shouldSplodeSourceOnBonk = value; } }
    }
}
