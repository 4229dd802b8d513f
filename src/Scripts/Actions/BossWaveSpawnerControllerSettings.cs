/*
 * Serialized wave list for the spawner. An entry with no ToSpawn falls back to the controller's
 * ToSpawn, Lane defaults to Random, and SpawnDelay is waited before that entry spawns.
 */
using System;
using System.Collections.Generic;
using UnityEngine;

[Serializable]
public class BossWaveSpawnerControllerSettings
{
    [Serializable]
    public class SpawnInfo
    {
        public GameObject ToSpawn;
        public BossWaveSpawnerController.Lane Lane = BossWaveSpawnerController.Lane.Random;
        public float SpawnDelay;
    }
    public List<SpawnInfo> Spawns = new List<SpawnInfo>();
}
