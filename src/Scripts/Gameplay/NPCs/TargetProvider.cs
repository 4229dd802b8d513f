/*
 * Abstract component whose subclasses supply a target Transform through GetTargetTransform.
 */
using UnityEngine;

namespace Melbetix.SuperLucky.Gameplay.BossBattle
{
    public abstract class TargetProvider : MonoBehaviour
    {
        public abstract Transform GetTargetTransform();

    }

}
