/*
 * Sets an Animator trigger when a collider enters this object's trigger volume and that collider's
 * transform parent is tagged Player. It can also set the trigger at Start. Start and collisions
 * share the _sent flag, so SendOnStart combined with SendOnlyOnce blocks every later send from
 * collisions. With DisablePlayerInput, the entering player's input is turned off and scheduled
 * back on after TimeToDisablePlayerInput.
 */
using Melbetix.SuperLucky.Gameplay.Player;
using System;
using UnityEngine;

namespace Melbetix.SuperLucky.Events
{
    /// <summary>
    /// Sends a trigger to an animator after the Player enters the trigger region.
    /// </summary>
    [AddComponentMenu("")]
    [Obsolete("Use SharedTriggerable instead")]
    public class SendAnimValueOnPlayerTrigger : Element
    {
        public Animator Animator;

        public string AnimatorString;

        public bool SendOnStart;

        public bool DisablePlayerInput;

        public float TimeToDisablePlayerInput = 1.0f;


        public bool SendOnlyOnce = true;

        /// <summary>
        /// When true, an entry is ignored unless the other collider's y position is strictly higher
        /// than this object's.
        /// </summary>
        public bool SendOnlyIfAbove;

        bool _sent;

        void Start()
        {
            if (SendOnStart)
            {
                Animator.SetTrigger(AnimatorString);
                _sent = true;
            }
        }

        void OnTriggerEnter(Collider other)
        {
            if (SendOnlyIfAbove)
            {
                if (other.transform.position.y <= transform.position.y)
                {
                    return;
                }
            }

            // This passes when repeat sends are allowed, or when nothing has been sent yet.
            if ((_sent == false && SendOnlyOnce == true) || (SendOnlyOnce == false))
            {
                if (other != null && other.transform != null && other.transform.parent != null &&
                    other.transform.parent.gameObject.CompareTag("Player"))
                {
                    Animator.SetTrigger(AnimatorString);
                    _sent = true;
                    if (DisablePlayerInput)
                    {
                        PlayerController controller =
                            other.transform.parent.gameObject.GetComponent<PlayerController>();
                        if (controller)
                        {
                            controller.Input.InputEnabled = false;

                            HelperFunctions.DelayAction(this, () => controller.Input.InputEnabled = true,
                                                        TimeToDisablePlayerInput);
                        }
                    }
                }
            }
        }
    }
}
