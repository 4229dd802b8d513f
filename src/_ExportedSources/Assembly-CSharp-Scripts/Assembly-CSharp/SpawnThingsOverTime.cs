/*
 * Releases CountRemaining copies of a prefab in bursts, at a rate that grows with how many are
 * left. Each frame it adds a per-second rate, clamped between the minimum and maximum, to an
 * accumulator. Whenever the accumulator is positive, it spends one unit to launch a burst through
 * EffectUtil.ExplodePrefabFromArea. It stops once the count reaches zero.
 */
using UnityEngine;

public class SpawnThingsOverTime : MonoBehaviour
{
    [Tooltip("Prefab to spawn")]
    public GameObject Prefab;
    [Tooltip("Maximum number to spawn per second (so ratio doesn't exceed this number)")]
    public int MaximumToSpawnPerSecond = 10;
    [Tooltip("Minimum number to spawn per second (so ratio doesn't go below this number)")]
    public int MinimumToSpawnPerSecond = 1;
    [Tooltip("Spawn rate per second relative to the CountRemaining")]
    public float RatioToSpawnPerSecond = 0.5f;
    [Tooltip("Number of spawns remaining")]
    public int CountRemaining = 20;
    [Tooltip("How many things to spawn in a single \"spawn\" (will not exceed CountRemaining")]
    public int SpawnedPerBurst = 3;
    [Tooltip("How far from transform.position things will spawn in a ring")]
    public float SpawnRadius = 1f;
    [Tooltip("How far from transform.position things will try to launch to in a ring")]
    public float LaunchRadius = 3f;
    [Tooltip("Minimum speed when calculating how fast things should get launched at their launch position")]
    public float MinimumLaunchSpeed = 15f;
    [Tooltip("Maximum distance that things will consider \"not a bottomless pit\" below their spawn position.")]
    public float MaximumDropDistance = 2f;
    /// <summary>
    /// Fractional burst accumulator carried from frame to frame.
    /// </summary>
    private float _toSpawn = 0;

    void Spawn(int howMany = 1)
    {
        EffectUtil.ExplodePrefabFromArea(Prefab, howMany, transform.position, SpawnRadius, LaunchRadius, true, MinimumLaunchSpeed, MaximumDropDistance);
    }

    void Update()
    {
        if (CountRemaining <= 0) return;
        // For example, 20 remaining with ratio 0.5 gives 10 per second, which the clamp then keeps
        // within 1..10.
        float toSpawn = RatioToSpawnPerSecond * CountRemaining;

        toSpawn = Mathf.Clamp(toSpawn, MinimumToSpawnPerSecond, MaximumToSpawnPerSecond);

        _toSpawn += toSpawn * Time.deltaTime;

        // The test is greater than zero, not at least one, so the first frame already fires a
        // burst and at most one fires per frame. With 10/s at 0.016 s frames: 0.16 fires, leaving
        // -0.84, and the next burst comes after about 0.084 s more.
        if (_toSpawn > 0)
        {
            _toSpawn -= 1;

            // The last burst is trimmed; for example, 2 left with 3 per burst spawns 2.
            int spawnedThisBurst = Mathf.Min(SpawnedPerBurst, CountRemaining);
            CountRemaining -= spawnedThisBurst;
            Spawn(spawnedThisBurst);
        }
    }
}
