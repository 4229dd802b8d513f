/*
 * Forwards each collision-stay contact to the PlayerController in Player, if set, as a
 * TriggerOther call with zero vectors.
 */
using Melbetix.SuperLucky.Gameplay.Player;
using UnityEngine;

public class PlayerCollisionEventSender : MonoBehaviour
{
    public PlayerController Player { get; private set; }
    
    void Start()
    {
    }

    void OnCollisionStay(Collision collision)
    {
        if (Player != null)
        {
            Player.TriggerOther(collision.collider.transform, collision.collider, Vector3.zero, true, Vector3.zero);
        }
    }
}
