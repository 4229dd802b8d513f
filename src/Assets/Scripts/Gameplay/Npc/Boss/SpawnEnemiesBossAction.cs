/*
 * Boss action that places one EnemyPrefab at each spawn transform, facing that transform's
 * forward. It passes RespawnTime to any RespawnController on the new enemy and then reports
 * completion at once.
 */
using System.Collections.Generic;
using Melbetix.SuperLucky.Gameplay.Interactables.RespawnController;
using UnityEngine;

namespace Melbetix.SuperLucky.Gameplay.Npc.Boss
{
    public class SpawnEnemiesBossAction : BossAction
    {
        public GameObject EnemyPrefab;
        public List<Transform> SpawnTransforms = new List<Transform>();
        public float RespawnTime = -1f;
        
        protected override void DoAction()
        {
            if (EnemyPrefab != null)
            {
                foreach (var spawnTransform in SpawnTransforms)
                {
                    var enemy = Instantiate(EnemyPrefab, spawnTransform.position, Quaternion.LookRotation(spawnTransform.forward, Vector3.up));

                    var respawn = enemy.GetComponent<RespawnController>();
                    if (respawn != null)
                    {
                        // The value is passed through unchanged, including the default of -1.
                        respawn.SetRespawnInterval(RespawnTime);
                    }
                }
            }

            // Completion is reported even when EnemyPrefab is null or SpawnTransforms is empty, so
            // the boss is not left waiting on this action.
            ActionCompleted();
        }

    }
}
