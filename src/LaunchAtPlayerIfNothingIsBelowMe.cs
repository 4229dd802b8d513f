/*
 * Checks every CheckCooldown seconds for ground below a non-kinematic Rigidbody. When no ground
 * lies within MaximumFallDistance, it launches the body toward a point two units above the player,
 * then waits LaunchCooldown seconds before checking again.
 */
using System.Collections;
using Melbetix.SuperLucky.Gameplay.Player;
using UnityEngine;

public class LaunchAtPlayerIfNothingIsBelowMe : MonoBehaviour {
    public float LaunchCooldown = 2f;

    public float MaximumFallDistance = 6f;

    public float CheckCooldown = 0.25f;
    public float MinimumLaunchSpeed = 16f;
    int _mask;
    /// <summary>
    /// Ends at once when no Rigidbody is attached.
    /// </summary>
    IEnumerator CheckRoutine() {
        var body = GetComponent<Rigidbody>();
        if (body == null)
            yield break;
        while (true) {
            var waitedForLaunch = false;
            if (!body.isKinematic && !Physics.Raycast(transform.position, Vector3.down, MaximumFallDistance, _mask)) {
                waitedForLaunch = true;
                if (PlayerController.Instance != null)
                    HelperFunctions.LaunchAt(body, PlayerController.Instance.transform.position + Vector3.up * 2,true, MinimumLaunchSpeed);
                yield return new WaitForSeconds(LaunchCooldown);
            }
            if(!waitedForLaunch)
                yield return new WaitForSeconds(CheckCooldown);
        }
    }

    void OnEnable() {
        // OnEnable runs before Start, so the layer mask is built here before the coroutine's first
        // raycast.
        Start();
        StartCoroutine(CheckRoutine());
    }

    void Start() {
        _mask = ~0;
        int nonDetailMask = (1 << LayerMask.NameToLayer("DetailSmall"));
        nonDetailMask |= (1 << LayerMask.NameToLayer("DetailLarge"));
        nonDetailMask |= (1 << LayerMask.NameToLayer("DetailTiny"));
        // The mask covers every layer except the three detail layers, so those props do not count
        // as ground.
        _mask &= ~nonDetailMask;
    }
}
