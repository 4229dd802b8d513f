/*
 * After _delay seconds, sets an animator bool when a named global event arrives. With
 * _unforgivableHacks set, Start only sends the HACK_you_can_move_now string event. With it
 * cleared, Start registers DoTrigger for _globalTrigger.
 */
using UnityEngine;
using Melbetix.Unity.Events;

public class SendAnimationTriggerOnGlobalEvent : MonoBehaviour 
{
	[SerializeField]
	string _animationTrigger;

	[SerializeField]
	string _globalTrigger;

	[SerializeField]
	float _delay = 1.0f;

	[SerializeField]
	bool _unforgivableHacks = true;

    void DoTrigger()
    {
        this.DelayAction(() =>
        {
            // The animator is looked up when the delay expires, not when the event arrives.
            var animator = GetComponentInChildren<Animator>();
            if (animator != null)
            {
                animator.SetBool(_animationTrigger, true);
            }

            if (_unforgivableHacks)
            {
                // After 1.5 more seconds, the bool is cleared and the move-now event is sent.
                this.DelayAction(() =>
                {
                    if (animator != null)
                    {
                        animator.SetBool(_animationTrigger, false);
                    }
                    GlobalEvents.Node.SendStringEvent("HACK_you_can_move_now");
                }, 1.5f);
            }
        }, _delay); 
    }

    void Start()
    {
        if (_unforgivableHacks)
        {
            GlobalEvents.Node.SendStringEvent("HACK_you_can_move_now");
        }
        else if (!string.IsNullOrEmpty(_globalTrigger))
        {
            GlobalEvents.Node.RegisterEventHandler(_globalTrigger, DoTrigger);
        }
    }
}
