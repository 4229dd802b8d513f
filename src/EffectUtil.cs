// Plays named effects on or at components, as the source's EffectSettings ask, and scatters prefabs (coins, shimmers)
// out of an area, launched to land within a radius around it.
using System.Collections;
using System.Collections.Generic;
using Melbetix.SuperLucky.Gameplay.Player;
using UnityEngine;

public static class EffectUtil
{
    public static GameObject PlayEffect(Component source, string effect, bool attach = true, bool ignoreEffectSound = false, bool asPrefab = false, bool enableLighting = true)
    {
        // A null source returns null and plays nothing, not even the sound.
        return source == null ? null : PlayEffectAt(source, effect, source.transform.position, attach, ignoreEffectSound, asPrefab, enableLighting);
    }

    public static GameObject PlayEffectAt(Component source, string effect, Vector3 position, bool attach = true, bool ignoreEffectSound = false, bool asPrefab = false, bool enableLighting = true)
    {
        // With no source a new EffectSettings is used, and there is no anchor to rotate from,
        // attach to or copy a layer from.
        EffectSettings settings = source != null ? EffectSettings.Get(source) : new EffectSettings();
        Transform anchor = source != null ? source.transform : null;
        // The spawner's rotation is used only when the settings ask for it and an anchor exists.
        Quaternion rotation = settings.UseSpawnerRotation && anchor != null ? anchor.rotation : Quaternion.identity;
        // Attaches if either the caller or the settings ask; Effect.Play still attaches only when
        // the anchor is not null.
        GameObject instance = Effect.Play(effect, anchor, position, rotation, attach || settings.Attached, ignoreEffectSound, asPrefab);
        if (instance != null)
        {
            if (settings.CopySourceLayer && source != null)
            {
                // Inactive children are included, so parts that switch on later also sit on the
                // source's layer.
                foreach (Transform part in instance.GetComponentsInChildren<Transform>(true))
                {
                    part.gameObject.layer = source.gameObject.layer;
                }
            }
            if (!enableLighting)
            {
                // Inactive lights are turned off as well, so they stay off if those parts are
                // activated later.
                foreach (Light light in instance.GetComponentsInChildren<Light>(true))
                {
                    light.enabled = false;
                }
            }
        }
        return instance;
    }

    // Plays the effect at the middle of what the target draws.
    public static GameObject PlayCenteredEffect(Component target, string effect)
    {
        Renderer[] renderers = target.GetComponentsInChildren<Renderer>();
        // With no renderers the effect plays at the target's pivot.
        Vector3 center = renderers.Length > 0 ? CalculateBounds(renderers).center : target.transform.position;
        return PlayEffectAt(target, effect, center);
    }

    public static Bounds CalculateBounds(Renderer[] renderers)
    {
        // The bounds start from the first renderer rather than an empty box, which would drag the
        // world origin into the result; an empty array gives a zero-size box at the origin.
        var bounds = new Bounds();
        for (int i = 0; i < renderers.Length; i++)
        {
            if (i == 0)
            {
                bounds = renderers[i].bounds;
            }
            else
            {
                bounds.Encapsulate(renderers[i].bounds);
            }
        }
        return bounds;
    }

    public static List<GameObject> ExplodePrefabFromArea(string prefabPath, int count, Vector3 origin, float spawnRadius, float launchRadius, bool launch, float minimumLaunchSpeed, float maximumDropDistance = -1f, GameObject instantiationParent = null, bool spawnAbovePlayer = false)
    {
        // A path with no prefab gives a null prefab and so an empty list.
        return ExplodePrefabFromArea(GameDB.GetPrefab(prefabPath), count, origin, spawnRadius, launchRadius, launch, minimumLaunchSpeed, maximumDropDistance, instantiationParent, spawnAbovePlayer);
    }

    // Spawns count copies around origin (or above the player) and, when launching, throws each so that it lands within
    // launchRadius of the origin: on the ground below if that is within maximumDropDistance, else at the origin's height.
    public static List<GameObject> ExplodePrefabFromArea(GameObject prefab, int count, Vector3 origin, float spawnRadius, float launchRadius, bool launch, float minimumLaunchSpeed, float maximumDropDistance = -1f, GameObject instantiationParent = null, bool spawnAbovePlayer = false)
    {
        var spawned = new List<GameObject>();
        if (prefab == null)
        {
            return spawned;
        }
        if (spawnAbovePlayer && PlayerController.Instance != null)
        {
            // Landing spots are also worked out around this raised origin, not around the origin
            // that was passed in.
            origin = PlayerController.Instance.transform.position + Vector3.up * 2f;
        }
        for (int i = 0; i < count; i++)
        {
            Vector3 position = origin + Random.insideUnitSphere * spawnRadius;
            GameObject go = Object.Instantiate(prefab, position, Quaternion.Euler(0f, Random.Range(0f, 360f), 0f));
            if (instantiationParent != null)
            {
                go.transform.SetParent(instantiationParent.transform, true);
            }
            Rigidbody body = go.GetComponent<Rigidbody>();
            // Kinematic bodies and objects without a Rigidbody are only placed, never thrown.
            if (launch && body != null && !body.isKinematic)
            {
                Vector2 offset = Random.insideUnitCircle * launchRadius;
                // The landing spot is picked on a flat disc at the origin's height.
                Vector3 landing = new Vector3(origin.x + offset.x, origin.y, origin.z + offset.y);
                RaycastHit hit;
                // The ray starts 1 unit above the spot and reaches maximumDropDistance below its
                // height; the default -1 skips the probe. Example: with 3, ground from 1 above to
                // 3 below the origin height is used.
                if (maximumDropDistance > 0f && Physics.Raycast(landing + Vector3.up, Vector3.down, out hit, maximumDropDistance + 1f))
                {
                    landing = hit.point;
                }
                body.velocity = LaunchVelocity(position, landing, minimumLaunchSpeed);
            }
            spawned.Add(go);
        }
        return spawned;
    }

    public static void ExplodePrefabFromAreaOverTime(string prefabPath, int count, Vector3 origin, float spawnRadius, float launchRadius, float duration, bool launch, float minimumLaunchSpeed, float maximumDropDistance = -1f)
    {
        ExplodePrefabFromAreaOverTime(GameDB.GetPrefab(prefabPath), count, origin, spawnRadius, launchRadius, duration, launch, minimumLaunchSpeed, maximumDropDistance);
    }

    public static void ExplodePrefabFromAreaOverTime(GameObject prefab, int count, Vector3 origin, float spawnRadius, float launchRadius, float duration, bool launch, float minimumLaunchSpeed, float maximumDropDistance = -1f)
    {
        StaticCoroutine.Do(ExplodeOverTime(prefab, count, origin, spawnRadius, launchRadius, duration, launch, minimumLaunchSpeed, maximumDropDistance));
    }

    private static IEnumerator ExplodeOverTime(GameObject prefab, int count, Vector3 origin, float spawnRadius, float launchRadius, float duration, bool launch, float minimumLaunchSpeed, float maximumDropDistance)
    {
        // The first spawn is immediate and each later one waits one interval. Example: count 5 and
        // duration 2 give 0.5, so spawns happen at 0, 0.5, 1, 1.5 and 2 s. A count of 1 spawns
        // once with no wait.
        float interval = count > 1 ? duration / (count - 1) : 0f;
        for (int i = 0; i < count; i++)
        {
            // Each step spawns a single copy, never above the player and with no parent.
            ExplodePrefabFromArea(prefab, 1, origin, spawnRadius, launchRadius, launch, minimumLaunchSpeed, maximumDropDistance);
            if (interval > 0f)
            {
                yield return new WaitForSeconds(interval);
            }
        }
    }

    // A throw that rises at least at minimumSpeed and comes down on target under gravity.
    private static Vector3 LaunchVelocity(Vector3 from, Vector3 target, float minimumSpeed)
    {
        // Gravity is taken as a positive size, at least 0.01, so the division below never divides
        // by zero even when gravity is off or points up.
        float gravity = Mathf.Max(-Physics.gravity.y, 0.01f);
        float rise = target.y - from.y;
        // A higher target needs at least sqrt(2·g·rise) of upward speed to reach it; the extra
        // 0.01 keeps the root below from going negative.
        float up = Mathf.Max(minimumSpeed, rise > 0f ? Mathf.Sqrt(2f * gravity * rise) + 0.01f : 0f);
        // This is the later root of the height equation, so the body arrives on the way down.
        // Example: g 9.81, rise 0, minimumSpeed 5 give up 5 and time (5+5)/9.81 ≈ 1.02 s.
        float time = (up + Mathf.Sqrt(Mathf.Max(up * up - 2f * gravity * rise, 0f))) / gravity;
        // Spreading the horizontal offset over that time lands the body on target, ignoring drag;
        // 3 units over 1.02 s is about 2.94 per second.
        Vector3 across = new Vector3(target.x - from.x, 0f, target.z - from.z) / time;
        return across + Vector3.up * up;
    }
}
