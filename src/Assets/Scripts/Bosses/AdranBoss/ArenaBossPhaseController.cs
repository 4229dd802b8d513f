/*
 * Runs a boss wave: the current phase's spawn list becomes a weighted lottery, and prefabs are
 * drawn and placed at random free anchors until no tickets remain. After that the action waits for
 * every spawned object to be destroyed or deactivated, then finishes. Start merges anchors
 * registered under an action-specific key with the inspector list and builds one slot per anchor.
 * Each spawn runs its own coroutine that claims a slot and walks the NPC forward out of its
 * anchor. Spawning pauses while no slot is free or the active count reaches the phase cap.
 */
using Melbetix;
using System.Collections;
using System.Collections.Generic;
using UnityEngine;

using Melbetix.Unity;
using Melbetix.Unity.Events;

using Melbetix.SuperLucky.EditorHelpers;
using Melbetix.SuperLucky.Gameplay.Pickups;

public class ArenaBossPhaseController : BossPhaseAction<ArenaBossPhaseControllerSettings>, IGrantShimmers {
    /// <summary>
    /// One slot per anchor. A slot is free when Occupant is null, destroyed or inactive, so a dead
    /// or disabled enemy frees its anchor without an explicit release.
    /// </summary>
    private class SpawnInfo
    {
        public Transform SpawnAnchor;
        public GameObject Occupant;
    }

    /// <summary>
    /// Inspector anchors. Start appends extra anchors found in the mapped transform list and skips
    /// any already present.
    /// </summary>
    public List<Transform> SpawnAnchors = new List<Transform>();
    /// <summary>
    /// Seconds used for three things: the NPC's initial wait, the length of its walk out of the
    /// anchor, and the divisor for its animation speed.
    /// </summary>
    public float SpawnWaitDuration = 0.5f;
    public string SpawnEffect;
    public float OffsetFromSpawn = 2f;
    public bool ForceLargeAggroRange = true;

    /// <summary>
    /// Built once in Start, so anchors added to SpawnAnchors later are never used.
    /// </summary>
    private List<SpawnInfo> _spawns = new List<SpawnInfo>();
    /// <summary>
    /// Every object spawned by this action. Entries are pruned lazily by DoWeHaveAnyObjects.
    /// </summary>
    private List<GameObject> _activeObjects = new List<GameObject>();

    bool _running;

    protected override void Start()
    {
        base.Start();

        // For example, an ActionName of wave1 looks up spawn_anchor_wave1. If the lookup gives
        // null, only the inspector anchors are used.
        string anchorId = "spawn_anchor_" + ActionName;
        var extraAnchors = MappedTransformDictionary.GetExistingList(anchorId);
        if (extraAnchors != null)
        {
            for (int i = 0; i < extraAnchors.Count; i++)
            {
                var extraAnchor = extraAnchors[i];
                if (extraAnchor == null) { continue; }

                if (!SpawnAnchors.Contains(extraAnchor.transform))
                {
                    SpawnAnchors.Add(extraAnchor.transform);
                }
            }
        }

        // Null anchors are skipped, so every slot starts with a non-null anchor and no occupant.
        for (int i = 0; i < SpawnAnchors.Count; i++)
        {
            var anchorTransform = SpawnAnchors[i];
            if (anchorTransform == null) { continue; }

            _spawns.Add(new SpawnInfo()
            {
                SpawnAnchor = anchorTransform
            });
        }
    }

    bool DoWeHaveAnyObjects()
    {
        // Unity's overloaded == treats destroyed objects as null, so this drops both destroyed and
        // deactivated entries. The cap check in the wave loop relies on this pruning happening
        // before it reads Count.
        _activeObjects.RemoveAll(o => o == null || o.activeInHierarchy == false);
        return _activeObjects.Count > 0;
    }

    bool DoWeHaveAvailableSpawns()
    {
        for (int i = 0; i < _spawns.Count; i++)
        {
            var spawn = _spawns[i];
            if (spawn.Occupant == null) { return true; }
            if (!spawn.Occupant.activeInHierarchy) { return true; }
        }

        return false;

    }

    IEnumerator SpawnObjectRoutine(GameObject prefab)
    {
        var potentialSpawns = new List<SpawnInfo>(_spawns);
        // Filters a copy so _spawns is left intact. Anchors destroyed since Start are excluded
        // here too. If nothing is free, this coroutine ends without spawning.
        potentialSpawns.RemoveAll(s => (s.SpawnAnchor == null || (s.Occupant != null && s.Occupant.activeInHierarchy)));
        if (potentialSpawns.Count == 0) { yield break; }

        var spawnInfo = HelperFunctions.RandomSample(potentialSpawns);

        var go = Instantiate(prefab, spawnInfo.SpawnAnchor.position, spawnInfo.SpawnAnchor.rotation);
        // Recorded before the first yield, and StartCoroutine runs up to that yield immediately.
        // The wave loop's next availability and cap checks therefore already see this object.
        _activeObjects.Add(go);
        spawnInfo.Occupant = go;
        var npc = go.GetComponent<NPCElement>();
        if (npc == null) { yield break; }

        npc.WaitFor(SpawnWaitDuration);
        // Set on the instance, not the prefab; ShimmerSpawnCount reads the prefab's own flag.
        npc.CreatesCoinOnDeath = true;

        if (ForceLargeAggroRange)
        {
            var npcTarget = npc.GetComponent<NPCTargetPlayerElement>();
            if (npcTarget != null)
            {
                npcTarget.AggroRadius = 100f;
                npcTarget.LeashRadius = 150f;
            }
        }

        GenericTween.TweenInstance tween = null;

        var body = npc.GetComponent<Rigidbody>();
        if (body == null) { yield break; }

        // Physics is suspended so the tween alone moves the body. The flag is restored afterwards
        // only if this code changed it.
        bool wasKinematic = body.isKinematic;
        if (wasKinematic == false)
        {
            body.isKinematic = true;
        }

        tween = GenericTween.MoveTo(npc.transform, spawnInfo.SpawnAnchor.position + (npc.transform.forward * OffsetFromSpawn), SpawnWaitDuration);
        // Animation speed matches the walk: OffsetFromSpawn 2, SpawnWaitDuration 0.5 and
        // AnimationSpeedRatio 1 give 2 * 1 / 0.5 = 4.
        npc.Visual.SetCurrentSpeed((OffsetFromSpawn * npc.Visual.AnimationSpeedRatio) / SpawnWaitDuration);

        yield return new WaitForSeconds(SpawnWaitDuration);

        // The tween is stopped after the same duration it was given, so any remainder cannot keep
        // moving the NPC once physics resumes.
        tween.IsCanceled = true;

        if (wasKinematic == false)
        {
            body.isKinematic = false;
        }

        if (string.IsNullOrEmpty(SpawnEffect) == false)
        {
            EffectUtil.PlayEffectAt(this, SpawnEffect, spawnInfo.SpawnAnchor.position);
        }

        yield break;
    }

    #region IGrantShimmers Members

    public int ShimmerSpawnCount
    {
        get {
            int count = 0;
            for (int i = 0; i < _phaseSettings.Count; i++)
            {
                var settings = _phaseSettings[i];
                for (int j = 0; j < settings.Spawns.Count; j++)
                {
                    var spawn = settings.Spawns[j];
                    if (spawn.ToSpawn == null) { continue; }

                    // Sums over all phases, not only the current one. Each entry adds the shimmers
                    // in its prefab times HowMany, plus HowMany more when the prefab's NPC does
                    // not create a coin on death. For example, 2 shimmers, HowMany 3 and a false
                    // flag give 6 + 3 = 9.
                    count += (HelperFunctions.CountShimmersInPrefab(spawn.ToSpawn) * spawn.HowMany);

                    var npc = spawn.ToSpawn.GetComponent<NPCElement>();
                    if (npc != null && npc.CreatesCoinOnDeath == false)
                    {
                        count += spawn.HowMany;
                    }
                }
            }
            return count;
        }
    }

    public int SpecialSpawnCount
    {
        get {
            int count = 0;
            for (int i = 0; i < _phaseSettings.Count; i++)
            {
                var settings = _phaseSettings[i];
                for (int j = 0; j < settings.Spawns.Count; j++)
                {
                    var spawn = settings.Spawns[j];
                    if (spawn.ToSpawn == null) { continue; }
                    // The same summation over every phase, counting the specials in each prefab
                    // times HowMany.
                    count += (HelperFunctions.CountSpecialsInPrefab(spawn.ToSpawn) * spawn.HowMany);
                }
            }
            return count;
        }
    }
    #endregion

    protected override void OnCancel()
    {
        // Also stops in-flight spawn walks and the wave loop, so FinishAction is not reached.
        StopAllCoroutines();
    }

    protected override void DoBossAction()
    {
        // The coroutine runs until its first yield before the trigger is sent, so the first enemy
        // may already exist when OnWaveBeginTrigger goes out.
        StartCoroutine(DoBossActionRoutine());
        SharedTrigger.Send(this, OnWaveBeginTrigger, gameObject);
    }

    [SharedTrigger(VisualLinkType.Trigger)]
    public string OnWaveBeginTrigger = "wave_begin";

    IEnumerator DoBossActionRoutine()
    {
        // Settings are read once, so the wave keeps the phase settings it started with.
        var settings = CurrentSettings;
        Lottery<ArenaBossPhaseControllerSettings.SpawnSettings> lottery = new Lottery<ArenaBossPhaseControllerSettings.SpawnSettings>();
        for (int i = 0; i < settings.Spawns.Count; i++)
        {
            var spawn = settings.Spawns[i];
            // Entries with no prefab or a non-positive count never enter the lottery. HowMany is
            // used as the ticket weight.
            if (spawn.ToSpawn == null || spawn.HowMany <= 0) { continue; }

            lottery.Add(spawn, spawn.HowMany);
        }

        // Spawn enemies
        while (lottery.TotalTickets > 0)
        {
            if (DoWeHaveAvailableSpawns() == false) { yield return new WaitForSeconds(.5f);  continue; }
            // A negative MaximumActiveSpawns disables the cap. Otherwise spawning waits in
            // half-second polls while the pruned active count is at or above the cap.
            if (settings.MaximumActiveSpawns >= 0 && DoWeHaveAnyObjects() == true && _activeObjects.Count >= settings.MaximumActiveSpawns) { yield return new WaitForSeconds(.5f);  continue; }

            var currentSpawn = lottery.Draw(true);

            if (currentSpawn.ToSpawn != null)
            {
                SpawnObject(currentSpawn.ToSpawn);

                // SpawnDelay separates draws only after an actual spawn request.
                yield return new WaitForSeconds(settings.SpawnDelay);
            }
            else
            {
                yield return new WaitForSeconds(0.1f);
            }
        }

        // After the last draw, the action stays open until every spawned object is destroyed or
        // inactive, polling every half second.
        while (DoWeHaveAnyObjects() == true)
        {
            yield return new WaitForSeconds(.5f);
        }

        FinishAction();
    }

    void SpawnObject(GameObject go)
    {
        StartCoroutine(SpawnObjectRoutine(go));
    }
}
