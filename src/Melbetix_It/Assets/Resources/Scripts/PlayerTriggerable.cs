/*
 * Base for objects that react when the player hits them. Collision events that name this object or
 * a child are passed to OnPlayerHit, and a true result makes the collision lethal. When a
 * Player-tagged collider enters this object's trigger, the overlap is reported to the player's
 * controller.
 */
using System;
using UnityEngine;
using Melbetix.Events;
using Melbetix.SuperLucky.Gameplay.Player;

public class PlayerTriggerable : MonoBehaviour {
    public bool RegionTriggered = false;
    public Boolean Triggered {
		get; 
		protected set;
	}
    public Boolean LastTriggerWasTailSwipe {
        get;
        private set;
    }

    public virtual bool OnPlayerHit(PlayerController player) {
		return false;
	}

    void HandlePlayerCollisionEvent(PlayerCollisionEvent e){
        // This is recorded for every collision event, including ones that involve other objects.
        LastTriggerWasTailSwipe = e.CollisionType == PlayerCollisionType.TailSwipe;
        if (e.Other.transform == transform || e.Other.transform.IsChildOf(transform)) {
            if (OnPlayerHit(e.Controller)) {
                e.MakeLethal();
            }
        }
    }

    protected virtual void Start() {
        this.RegisterEventHandler<PlayerCollisionEvent>(HandlePlayerCollisionEvent, true);
    }

    void OnTriggerEnter(Collider otherCollider) {
		if (otherCollider.tag == "Player") {
			var playerController = HelperFunctions.TopLevelParent(otherCollider.transform).GetComponentInChildren<PlayerController>();
			if (playerController != null) {
				playerController.TriggerOther(transform, GetComponent<Collider>(), triggerable: true);
			}
		}
	}
}
