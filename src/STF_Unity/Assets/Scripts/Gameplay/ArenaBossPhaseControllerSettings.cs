/*
 * Serializable settings data: spawn entries pairing a prefab with a count, plus a cap on active
 * spawns and a delay.
 */
using UnityEngine;
using System.Collections.Generic;

[System.Serializable]
public class ArenaBossPhaseControllerSettings
{
    [System.Serializable]
    public class SpawnSettings
    {
        public GameObject ToSpawn;
        public int HowMany = 1;
    }
    public List<SpawnSettings> Spawns = new List<SpawnSettings>();
    public int MaximumActiveSpawns = 3;
    public float SpawnDelay = 0.5f;
}
