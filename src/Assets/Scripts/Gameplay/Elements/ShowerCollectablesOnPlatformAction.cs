/*
 * A platform action that, when triggered, sprays Count copies of a prefab outward from a point
 * near the platform, spread over LaunchDuration, and reports how many shimmers and specials that
 * spray grants. The same TargetPrefab feeds both the counts and the spawn, so they stay in step.
 */
using UnityEngine;

using Melbetix.SuperLucky;
using Melbetix.SuperLucky.Effects;
using Melbetix.SuperLucky.Gameplay;
using Melbetix.SuperLucky.Gameplay.Player;
using Melbetix.SuperLucky.Global;

/// <summary>
/// A platform action to spawn a bunch of collectables, outwards from the platform center
/// </summary>
public class ShowerCollectablesOnPlatformAction : TriggerOnPlatformAction, IGrantShimmers
{
    public int ShimmerSpawnCount
    {
        // Per-prefab count times Count; a prefab holding one shimmer gives 1 * 20 = 20.
        get { return HelperFunctions.CountShimmersInPrefab(TargetPrefab) * Count; }
    }

    public int SpecialSpawnCount
    {
        get { return HelperFunctions.CountSpecialsInPrefab(TargetPrefab) * Count; }
    }

    public const int Count = 20;
    public const float MinimumLaunchSpeed = 25f;
    public const float SpawnRadius = 0.5f;
    public const float LaunchRadius = 6f;
    public const float LaunchDuration = 1f;
    public const string PrefabName = "Collectable/PhysicalShimmer";
    public const float MaximumBelowDistance = 4f;

    public string PrefabOverride;
    public string TargetPrefab
    {
        // A null or empty override falls back to the default prefab path.
        get { return string.IsNullOrEmpty(PrefabOverride) ? PrefabName : PrefabOverride; }
    }

    public Vector3 SpawnOffset = Vector3.up;

    /// <summary>
    /// Unity calls Reset when the component is added or reset in the editor, so new instances fire
    /// once, on break.
    /// </summary>
    protected void Reset()
    {
        ActionType = PlatformActionType.OnBreak;
        TriggersRemaining = 1;
    }
    
    protected override void OnActionTrigger()
    {
        // The spray centre is the platform position plus SpawnOffset, one unit up by default.
        EffectUtil.ExplodePrefabFromAreaOverTime(TargetPrefab, Count, transform.position + SpawnOffset, SpawnRadius, LaunchRadius, LaunchDuration, true, MinimumLaunchSpeed, MaximumBelowDistance);
    }
}
