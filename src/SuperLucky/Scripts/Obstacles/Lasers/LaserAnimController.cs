/*
 * Fires the named trigger on the assigned animator, ignoring calls with no animator or a null or
 * empty name.
 */
using UnityEngine;

namespace Melbetix.SuperLucky.Gameplay.Obstacles.Lasers
{
    public class LaserAnimController : MonoBehaviour
    {
        [SerializeField]
        private Animator _animator;

        public void PlaySequence(string sequenceName)
        {
            if (_animator == null || string.IsNullOrEmpty(sequenceName))
            {
                return;
            }

            _animator.SetTrigger(sequenceName);
        }
    }
}
