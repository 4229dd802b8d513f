/*
 * Slides a target between a hide point and a show point while the player is inside the trigger.
 * Enter and exit only flip Showing. Update moves Progress toward 1 over ShowDuration, or back
 * toward 0 over HideDuration. It eases Progress with a sine curve and switches the target's active
 * state at the ends.
 */
using System;
using UnityEngine;
using Melbetix.SuperLucky.EditorHelpers;
using Melbetix.SuperLucky.Gameplay.Player;

public class MoveAndHideBasedOnTrigger : TriggerOnPlayerTrigger {
    public float ShowDuration = 1.0f;
    public float HideDuration = 2.0f;

    public Transform ShowPosition;
    public Transform HidePosition;
	public Transform TransformToShow;

	public bool Showing { get; private set; }
	public float Progress { get; private set; }

	protected override void OnPlayerEnter(PlayerController player) {
		Showing = true;
	}
    
    protected override void OnPlayerExit(PlayerController player) {
        Showing = false;
    }

    private void Update() {
		if (TransformToShow != null) {
            if (TransformToShow.gameObject.activeSelf) {
                if (Showing) {
                    Progress += (Time.deltaTime / ShowDuration);
                    if (Progress > 1.0f) {
                        Progress = 1.0f;
                    }
                }
                else
                {
                    Progress -= (Time.deltaTime / HideDuration);
                    if (Progress < 0.0f) {
                        Progress = 0.0f;
                        TransformToShow.gameObject.SetActive(false);
                    }
                }
                TransformToShow.position = Vector3.Lerp(HidePosition.position, ShowPosition.position, HelperFunctions.CalculateSineLerpProgress(Progress));
            } else {
                if (Showing) {
                    TransformToShow.gameObject.SetActive(true);
                }
            }
        }
    }
}
