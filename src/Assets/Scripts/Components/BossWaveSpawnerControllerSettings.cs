/*
 * Serializable list of spawn entries, each naming a prefab, a lane and a spawn delay that defaults
 * to one.
 */
using UnityEngine;
using System;
using System.Collections.Generic;

[Serializable]
public class BossWaveSpawnerControllerSettings {
    [Serializable]
    public class SpawnInfo
    {
        public GameObject ToSpawn;
        public BossWaveSpawnerController.Lane Lane;
        public float SpawnDelay = 1;
    }

    public List<SpawnInfo> Spawns = new List<SpawnInfo>();
}
