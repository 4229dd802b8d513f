/*
 * Runs one spawning wave for a boss phase. DoBossAction starts a coroutine that spawns the current
 * settings' entries at SpawnAnchor one after another, puts each spawned NPC on a lane or leaves it
 * free, and calls FinishAction once every spawned object is destroyed or inactive. NPCs given a
 * lane become patrollers on that lane's points with DieOnRouteComplete set. The Begin and End
 * animator triggers frame the spawning part. Cancelling stops the coroutine, so FinishAction is
 * not reached.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using Melbetix.SuperLucky;
using UnityEngine;

public class BossWaveSpawnerController : BossPhaseAction<BossWaveSpawnerControllerSettings>
{
    /// <summary>
    /// None leaves the NPC unassigned. Random picks a free, active lane when one exists.
    /// </summary>
    public enum Lane
    {
        None,
        Random
    }

    private class LaneInfo
    {
        public LinkedPoints LinkedPoints;
        /// <summary>
        /// A lane counts as busy while this is a live object. After the occupant is destroyed,
        /// Unity's null comparison treats it as null and the lane becomes free again.
        /// </summary>
        public GameObject CurrentOccupant;
    }

    public GameObject ToSpawn;
    public Transform SpawnAnchor;
    public bool DisableAggroOnLanes = true;
    public bool DisableSineOffsetOutsideOfLanes = true;
    public List<LinkedPoints> Lanes = new List<LinkedPoints>();
    public float ReducedAggro = 6.0f;
    public float RandomBonusSpeed = 5.0f;
    public Animator Animator;
    public string BeginAnimTrigger;
    public string EndAnimTrigger;

    private List<LaneInfo> _laneInfo = new List<LaneInfo>();

    protected override void Start()
    {
        base.Start();
        // Null lane entries are skipped, so _laneInfo can be shorter than Lanes.
        for (int i = 0; i < Lanes.Count; ++i)
        {
            var lane = Lanes[i];
            if (lane == null) continue;
            _laneInfo.Add(new LaneInfo { LinkedPoints = lane });
        }
    }

    private void AssignNPCToLane(NPCElement npc, Lane lane)
    {
        bool wasInLane = false;
        if (lane == Lane.Random)
        {
            List<LaneInfo> availableLanes = new List<LaneInfo>(_laneInfo);
            // Drops lanes with a live occupant and lanes whose point object is inactive in the
            // hierarchy. With none left, the NPC is handled as outside of lanes.
            availableLanes.RemoveAll(l => l.CurrentOccupant != null || !l.LinkedPoints.gameObject.activeInHierarchy);
            if (availableLanes.Count > 0)
            {
                wasInLane = true;
                var l = availableLanes.RandomSample();
                l.CurrentOccupant = npc.gameObject;

                // Increase chase speed
                var chaser = npc.GetComponent<NPCChasingController>();
                if (chaser != null)
                {
                    // Random.value lies in [0,1]. With RandomBonusSpeed 5 the chaser gains between
                    // 0 and 5, e.g. 2 for a value of 0.4.
                    chaser.ChaseSpeed += RandomBonusSpeed * UnityEngine.Random.value;
                    chaser.MaximumChaseDuration = 0;
                }

                var patrol = npc.GetComponent<NPCPatrolElement>();
                // A patrol element is configured here only when it is added. An existing one keeps
                // its own wait and speed and only receives the route and the die flag below.
                if (patrol == null)
                {
                    patrol = npc.gameObject.AddComponent<NPCPatrolElement>();
                    patrol.WaitAtPoint = 0;
                    if (chaser != null)
                    {
                        patrol.PatrolSpeed = chaser.ChaseSpeed;
                    }
                    npc.PassiveController = patrol;
                }

                patrol.DieOnRouteComplete = true;
                patrol.PatrolPoints = l.LinkedPoints.Points.ToArray();
                if (DisableAggroOnLanes)
                {
                    var aggro = npc.GetComponent<NPCTargetPlayerElement>();
                    if (aggro != null)
                    {
                        aggro.AggroRadius = ReducedAggro;
                    }
                }
            }
        }

        // Covers Lane.None as well as a Random request that found no free lane.
        if (!wasInLane && DisableSineOffsetOutsideOfLanes)
        {
            var sine = npc.GetComponent<SineOffset>();
            if (sine != null)
            {
                sine.enabled = false;
            }
        }
    }

    private void AssignNPCToLane(GameObject go, Lane lane)
    {
        var npcElement = go.GetComponent<NPCElement>();
        if (npcElement != null)
        {
            AssignNPCToLane(npcElement, lane);
        }
    }

    private IEnumerator DoWave()
    {
        if (Animator != null)
        {
            Animator.SetTrigger(BeginAnimTrigger);
        }
        var settings = CurrentSettings;
        List<GameObject> spawned = new List<GameObject>();
        for (int i = 0; i < settings.Spawns.Count; ++i)
        {
            var spawn = settings.Spawns[i];
            // Delays are waited one after another, so they add up: delays 0, 1 and 2 spawn at 0, 1
            // and 3 seconds.
            yield return new WaitForSeconds(spawn.SpawnDelay);
            // A failing spawn is logged and the loop continues with the next entry.
            try
            {
                var go = Instantiate(spawn.ToSpawn != null ? spawn.ToSpawn : ToSpawn, SpawnAnchor.position, SpawnAnchor.rotation);
                AssignNPCToLane(go, spawn.Lane);
                spawned.Add(go);
            }
            catch (Exception ex)
            {
                Debug.LogException(ex);
            }
        }

        if (Animator != null)
        {
            yield return new WaitForSeconds(1);
            Animator.SetTrigger(EndAnimTrigger);
        }

        // Wait for all spawned NPCs to die
        while (spawned.Count > 0)
        {
            // The index advances only when an entry is kept, because RemoveAt shifts the next item
            // into slot i. If nothing was spawned, the outer loop is skipped and the action
            // finishes at once.
            for (int i = 0; i < spawned.Count;)
            {
                var go = spawned[i];
                if (go == null || !go.activeInHierarchy)
                {
                    spawned.RemoveAt(i);
                }
                else
                {
                    ++i;
                }
            }
            yield return new WaitForSeconds(0.1f);
        }

        // Finish
        FinishAction();
    }

    protected override void DoBossAction()
    {
        StartCoroutine(DoWave());
    }


    protected override void OnCancel()
    {
        StopAllCoroutines();
    }
}
