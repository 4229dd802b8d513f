/*
 * Spawns copies of a prefab at random anchors, checked once per frame. Spawning is gated by an On
 * switch (flipped by shared triggers and by disable/enable), a lifetime spawn cap and a
 * live-instance cap, and by either a random time delay or a distance the spawner must move. When
 * launching is enabled, each instance is thrown in an arc from the spawner to a spot near its
 * anchor, and any NPC on it is told to wait. Destroyed instances are pruned from the live list
 * before each capacity check.
 */
using Melbetix;
using Melbetix.SuperLucky.EditorHelpers;
using Melbetix.Unity.Events;
using System.Collections.Generic;
using UnityEngine;

public class PeriodicPrefabSpawner : Element
{
    private const int CheckStep = 20;

    /// <summary>
    /// Time waits a random SpawnDelay between spawns; Distance waits until the spawner has moved
    /// SpawnDistance from where the last spawn was allowed.
    /// </summary>
    public enum SpawnType { Time, Distance }

    public bool On = true;

    public SpawnType SpawnerType;

    [SharedTrigger(VisualLinkType.Trigger, false)]
    public string OnTrigger;

    [SharedTrigger(VisualLinkType.Trigger, false)]
    public string OffTrigger;

    [Tooltip("How many spawns are allowed. <= 0 = infinite")]
    public int MaximumSpawns;
    /// <summary>
    /// Counts every spawn ever made and is never lowered, so MaximumSpawns limits lifetime spawns,
    /// not live ones.
    /// </summary>
    private int _totalSpawned;

    [Tooltip("How many instances spawned from this spawner can exist at once.")]
    public int MaxActive = 1;
    private DelayedWorkAction _delayedWork;

    [Tooltip("Requires SpawnType == Time. Delay between spawns. If the max limit is reached, it will reset the delay when a spawn is available (prevents insta spawn")]
    public RangeValue SpawnDelay = new RangeValue(1f, 2f);

    private float _nextSpawn;

    [Tooltip("Requires SpawnType == Distance. Minimum distance before another prefab is spawned")]
    public float SpawnDistance = .5f;
    /// <summary>
    /// Set once the live count reaches MaxActive. While set, the time and distance gates are
    /// skipped so a freed slot is noticed at once, and the next pass only restarts the delay
    /// instead of spawning.
    /// </summary>
    private bool _wasAtCapacity;

    [Tooltip("Prefab to spawn.")]
    public GameObject ToSpawn;

    [Tooltip("Effect to play on the instance when it's spawned.")]
    public string SpawnEffect;

    [Tooltip("Whether or not we should launch from an offset point relative to our spawn point or we should launch at our transform position.")]
    public bool LaunchFromOffset;

    [Tooltip("If launching, the random radius to offset from the launch position.")]
    public float SpawnRadiusOffset;

    [Tooltip("Offset from our spawn point that we should use for the launch position.")]
    public Vector3 OffsetFromSpawn;

    /// <summary>
    /// Instances this spawner made that still count toward MaxActive; entries become null when
    /// destroyed and are pruned by BringOutTheDead.
    /// </summary>
    private List<Transform> _spawned = new List<Transform>();

    [Tooltip("Spawn position anchors.")]
    public List<Transform> SpawnAnchors = new List<Transform>();

    [Tooltip("How far around a spawn anchor a random horizontal offset can be added.")]
    public float LaunchRadius = 1f;

    [Tooltip("Whether or not we should launch to our spawn point or instantly spawn there.")]
    public bool LaunchToSpawnPoint = true;

    [Tooltip("Whether to use a high arc or a the most direct arc when launching to the spawn point.")]
    public bool HighLaunchArc = true;

    [Tooltip("Minimum speed to launch at the target.")]
    public float MinimumLaunchSpeed = 16f;

    [Tooltip("How long a spawned NPC should wait before doing anything after it's spawned and/or launched.")]
    public float NPCWaitDurationAfterSpawn = 2f;


    [Tooltip("Prevents spawning of additional objects if any VisibleZoneBoundingBox containing the camera has this tag (not Unity tag, but a zone tag).")]
    public string DisableIfZoneHasThisTag;


    private Vector3 _lastSpawnPosition = Vector3.zero;

    /// <summary>
    /// On as it was when last disabled; null until the first disable, so OnEnable leaves the
    /// inspector value alone the first time.
    /// </summary>
    private bool? _onBeforeDisable;

    void BringOutTheDead()
    {
        // Unity's overloaded == treats destroyed objects as null, so this drops instances
        // destroyed elsewhere and frees their slots.
        _spawned.RemoveAll(t => t == null);
        SpawnAnchors.RemoveAll(t => t == null);
    }

    void OnOnTrigger()
    {
        On = true;
    }

    void OnOffTrigger()
    {
        On = false;
    }
		
    void Update()
    {
        CheckForSpawns();
    }
	
	
    void CheckForSpawns()
    {
        if (!On)
        {
            return;
        }

        if (MaximumSpawns > 0 && _totalSpawned >= MaximumSpawns)
        {
            return;
        }

        if (SpawnerType == SpawnType.Time && Time.time < _nextSpawn && !_wasAtCapacity)
        {
            return;
        }

        if (SpawnerType == SpawnType.Distance && (transform.position - _lastSpawnPosition).sqrMagnitude < SpawnDistance*SpawnDistance && !_wasAtCapacity)
        {
            return;
        }
		
	
        if (ToSpawn == null)
        {
            return;
        }

        if (VisibleZoneBoundingBox.HasTag(DisableIfZoneHasThisTag))
        {
            return;
        }

        BringOutTheDead();

        // Example with MaxActive 1 and SpawnDelay 1 to 2: a spawn at time 0 sets the flag; if the
        // instance dies at time 5, the next pass sets _nextSpawn to 5 plus a delay of, say, 1.5,
        // clears the flag and returns, so the next spawn comes near 6.5 rather than at once.
        if (MaxActive < 0 || _spawned.Count < MaxActive)
        {
            _nextSpawn = Time.time + SpawnDelay.RandomInRange;
            _lastSpawnPosition = transform.position;

            if (_wasAtCapacity)
            {
                _wasAtCapacity = false;
                return;
            }

            Transform useAnchor = HelperFunctions.RandomSample(SpawnAnchors);

            // When launching, the instance starts at the spawner and lands near the anchor;
            // otherwise it appears directly at the anchor.
            Vector3 launchPosition = LaunchToSpawnPoint ? transform.position : useAnchor.position;

            // If we need to offset our launch position.
            if (LaunchFromOffset && LaunchToSpawnPoint)
            {
                launchPosition = useAnchor.position + OffsetFromSpawn;
            }

            // If we need to offset our spawn point.
            if (LaunchToSpawnPoint)
            {
                Vector2 offset = (UnityEngine.Random.insideUnitCircle * SpawnRadiusOffset);
                launchPosition.x += offset.x;
                launchPosition.y += offset.y;
            }

            // The anchor rotation is only the starting rotation; when launching, it is replaced
            // below by a facing toward the landing point.
            GameObject spawned = Object.Instantiate(ToSpawn, launchPosition, useAnchor.rotation);
            _spawned.Add(spawned.transform);
            _totalSpawned++;

            EffectUtil.PlayEffect(spawned.transform, SpawnEffect);

            if (LaunchToSpawnPoint)
            {
                Vector2 offset = (UnityEngine.Random.insideUnitCircle * LaunchRadius);
                Vector3 launchTarget = useAnchor.position + new Vector3(offset.x, 0f, offset.y);

                // Always try to arrive facing forwards (kind of)
                Vector3 landFacing = launchTarget - launchPosition;
                landFacing.y = 0f;

                spawned.transform.rotation = Quaternion.LookRotation(landFacing);

                NPCElement npc = HelperFunctions.FindComponentUpwards<NPCElement>(spawned);
                if (npc != null)
                {
                    // Passes a setter, false, the current LockHorizontalVelocityWhileWaiting value
                    // and the wait duration to ToggleValue, then makes the NPC wait that same
                    // duration while the launch carries it.
                    HelperFunctions.ToggleValue(value => npc.LockHorizontalVelocityWhileWaiting = value, false, npc.LockHorizontalVelocityWhileWaiting, NPCWaitDurationAfterSpawn);
                    npc.WaitFor(NPCWaitDurationAfterSpawn);

                    NPCGroundWanderingController wander = npc.GetComponent<NPCGroundWanderingController>();
                    if (wander != null)
                    {
                        // Centres wandering on the landing point rather than on the spawn
                        // position.
                        wander.SetWanderOrigin(launchTarget);
                    }

                    NPCHopperWaypointMotorElement hopMotor = npc.GetComponent<NPCHopperWaypointMotorElement>();
                    if (hopMotor != null)
                    {
                        hopMotor.DoHopEffects();
                    }
                }

                HelperFunctions.LaunchAt(spawned.transform, launchTarget, HighLaunchArc, MinimumLaunchSpeed);
            }

            // Checked after adding, so the flag is set on the same pass that fills the last slot.
            if (MaxActive >= 0 && _spawned.Count >= MaxActive)
            {
                _wasAtCapacity = true;
            }
        }
        else
        {
            // At capacity, the flag keeps the time and distance gates open so each frame rechecks
            // for a freed slot.
            _wasAtCapacity = true;
        }
    }

    void OnDisable()
    {
        _onBeforeDisable = On;
        On = false;
    }

    void OnEnable()
    {
        if (_onBeforeDisable.HasValue)
        {
            On = _onBeforeDisable.Value;
        }
    }

    void Start()
    {
        SharedTrigger.Listen(this, OnOnTrigger, OnTrigger);
        SharedTrigger.Listen(this, OnOffTrigger, OffTrigger);
    }

    void OnDrawGizmos()
    {
        VisualLinkManager.DrawInput(OnTrigger, this, VisualLinkType.Trigger);
        VisualLinkManager.DrawInput(OffTrigger, this, VisualLinkType.Trigger);

        Gizmos.color = Color.white;

        for (int i = 0; i < SpawnAnchors.Count; ++i)
        {
            Transform anchor = SpawnAnchors[i];
            if (anchor == null)
            {
                continue;
            }

            // Draws the landing radius around each anchor and, when launching from an offset, the
            // offset ray.
            HelperFunctions.DrawGizmoWireCircle(anchor.position, LaunchRadius);

            if (LaunchFromOffset)
            {
                Gizmos.DrawRay(anchor.position, OffsetFromSpawn);
            }
        }
    }
}
