/*
 * Forwards trigger names from an Animator's GameObject to an AnimationActionController, doing
 * nothing when none is assigned.
 */
using UnityEngine;

namespace Melbetix.SuperLucky.Sequences
{
    public class AnimationActionControllerProxy : MonoBehaviour
    {
        [SerializeField]
        private AnimationActionController _controller;

        public void RespondTo(string trigger)
        {
            if (_controller == null)
            {
                return;
            }

            _controller.RespondTo(trigger);
        }
    }
}
