/*
 * Sends a single global CompleteLevelEvent on the first PlayerTriggerEvent. LevelEnded then stays
 * true and blocks every later trigger from sending again.
 */
using Melbetix.Events;
using Melbetix.Unity.Events;
using Melbetix.SuperLucky.Gameplay.Player;
using UnityEngine;

class CompleteLevelOnPlayerEnter : MonoBehaviour
{
    public bool LevelEnded {get; private set;}

    void OnPlayerTrigger(PlayerTriggerEvent e)
    {
        if(!LevelEnded)
        {
            LevelEnded = true;
            GlobalEvents.Node.SendEvent(new CompleteLevelEvent());
        }
    }

    void Start()
    {
        this.RegisterEventHandler<PlayerTriggerEvent>(OnPlayerTrigger, true);
    }
}
