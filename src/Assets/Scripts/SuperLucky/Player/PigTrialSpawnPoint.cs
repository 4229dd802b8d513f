/*
 * A spawn point that freezes the player at the start. Spawn adds this object as a control override
 * on the spawned PlayerController. After base Start has produced a player, a coroutine turns the
 * player to face the spawn point's rotation, waits StartDelay seconds, and then removes the
 * override.
 */
using Melbetix.SuperLucky.Gameplay.Player;
using System.Collections;
using UnityEngine;

namespace Melbetix.SuperLucky.Player
{
    public class PigTrialSpawnPoint : PlayerSpawnPoint
    {
        public float StartDelay = 3f;

        protected override void Spawn()
        {
            base.Spawn();
            PlayerController spawnedPlayer = LastSpawned.GetComponent<PlayerController>();
            if (spawnedPlayer != null)
            {
                spawnedPlayer.AddControlOverride(this);
            }
        }

        protected override void Start()
        {
            base.Start();
            // The coroutine starts only if base Start actually spawned something; otherwise the
            // override is never removed here.
            if (LastSpawned != null)
            {
                StartCoroutine(SpawnRoutine());
            }
        }

        private IEnumerator SpawnRoutine()
        {
            PlayerController player = LastSpawned.GetComponent<PlayerController>();
            if (player == null)
            {
                yield break;
            }
            player.transform.rotation = base.transform.rotation;
            // With the default of 3, control returns three seconds after Start.
            yield return new WaitForSeconds(StartDelay);
            player.RemoveControlOverride(this);
        }
    }
}
