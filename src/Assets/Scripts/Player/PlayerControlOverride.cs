/*
 * Base component for things that take control of the player by registering themselves as an
 * override on the PlayerController singleton. IsControllingPlayer reads and writes that
 * registration. The lock and unlock pair freezes the character while leaving the camera free to
 * move. IsProgressKeyDown polls several inputs for a request to continue.
 */
using Melbetix.SuperLucky.Gameplay.Player;
using UnityEngine;
using Melbetix.SuperLucky.Input;
using Melbetix.SuperLucky.Interactions;

public class PlayerControlOverride : Element
{
    public bool IsControllingPlayer
    {
        set
        {
            // Setting true registers this override and setting false removes it. Both do nothing
            // when there is no player instance.
            if (value)
            {
                TakeControl();
            }
            else
            {
                ReleaseControl();
            }
        }
        get
        {
            // The getter returns false when there is no player, so callers need no separate null
            // check.
            return PlayerController.Instance != null && PlayerController.Instance.IsControlledBy(this);
        }
    }

    public virtual void OnDamageInteraction(DamageInteractionEvent e)
    {
        // Intentionally left blank. Implemented by child classes.
    }

    public void TakeControl()
    {
        if (PlayerController.Instance != null)
        {
            PlayerController.Instance.AddControlOverride(this);
        }
    }

    public void ReleaseControl()
    {
        if (PlayerController.Instance != null)
        {
            PlayerController.Instance.RemoveControlOverride(this);
        }
    }

    //locks the player's character in place but keeps the camera able to move
    public void LockPlayerMovement()
    {
        // Unlike TakeControl, this does not check PlayerController.Instance, so a player must
        // exist before calling it.
        PlayerController player = PlayerController.Instance;

        player.VisualController.UseExternalLookDirection = true;
        player.Frozen = true;

        TakeControl();
        // The look direction is set after external look is switched on, which pins the visual to
        // the facing the player had when locked.
        player.VisualController.SetLookDirection(player.transform.forward);

        // This resets the player to the default state with no jump, so no jump or other state
        // carries on into the lock.
        player.ForceStateAndJumpType(PlayerControllerState.Default, PlayerJumpType.None);
    }

    //unlocks the player's character after a LockPlayerMovement
    public void UnlockPlayerMovement()
    {
        PlayerController player = PlayerController.Instance;
        player.Frozen = false;
        player.VisualController.UseExternalLookDirection = false;

        ReleaseControl();
        // It resets the state again on release, so the player resumes from default and not from a
        // state set while locked.
        player.ForceStateAndJumpType(PlayerControllerState.Default, PlayerJumpType.None);
    }

    public bool IsProgressKeyDown()
    {
        // This is true if any one of these inputs reports a press. The checks run in order and
        // stop at the first true one.
        return GlobalInputManager.StartButton.WasPressed ||
                GlobalInputManager.Menu.WasPressed ||
                GlobalInputManager.Action2.WasPressed ||
                GlobalInputManager.Action3.WasPressed ||
                GlobalInputManager.Action4.WasPressed ||
                GlobalInputManager.IsProgressKeyDown ||
                UIInputManager.WasAnyButtonPressed;
    }
}
