/*
 * Vetoes the player's wave. In Awake it sets a flag and subscribes to the global
 * ShouldThePlayerReallyWave query. Every query it receives then calls DoNotWave, because the flag
 * is never cleared here.
 */
using Melbetix.SuperLucky.Gameplay.Player;
using Melbetix.Unity.Events;
using System;
using UnityEngine;

namespace Melbetix.SuperLucky.Player
{
    public class DisableWaveOnStart : MonoBehaviour
    {
        private bool _dontLetPlayerWave;

        private void Awake()
        {
            this._dontLetPlayerWave = true;
            GlobalEvents.Node.RegisterEventHandler<PlayerVisualController.ShouldThePlayerReallyWave>(new Action<PlayerVisualController.ShouldThePlayerReallyWave>(this.OnWaveQuestion));
        }

        private void OnWaveQuestion(PlayerVisualController.ShouldThePlayerReallyWave shouldWave)
        {
            if (this._dontLetPlayerWave)
            {
                shouldWave.DoNotWave();
            }
        }
    }
}
