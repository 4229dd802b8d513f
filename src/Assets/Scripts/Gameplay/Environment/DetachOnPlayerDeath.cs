/*
 * On the player controller's "player_died" event, registered in Start, detaches the required
 * FollowPositionAsIfChild component.
 */
using Melbetix.SuperLucky.Gameplay.Player;
using UnityEngine;

[RequireComponent(typeof(FollowPositionAsIfChild))]
public class DetachOnPlayerDeath : MonoBehaviour
{
    private FollowPositionAsIfChild _follow;

    // Use this for initialization
    private void Start()
    {
        _follow = GetComponent<FollowPositionAsIfChild>();

        PlayerController player = PlayerController.Instance;
        // PlayerController.Instance is used without a null check, so it must exist by Start.
        player.Events.RegisterEventHandler("player_died", OnPlayerDied);
    }

    private void OnPlayerDied()
    {
        if (_follow != null)
        {
            _follow.Detach();
        }
    }
}
