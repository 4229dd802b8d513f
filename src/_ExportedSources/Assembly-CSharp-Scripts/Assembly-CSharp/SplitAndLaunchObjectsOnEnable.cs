/*
 * When this object is enabled, every Rigidbody on it or its children is detached and thrown along
 * the anchor's forward axis, with random sideways and vertical spread and a random spin. Each
 * thrown body is also handed to StaticCoroutine.Do with a coroutine that waits DestroyDuration,
 * removes its colliders, freezes it, shrinks it and then destroys it.
 */
using System.Collections;
using Melbetix.SuperLucky.Effects;
using UnityEngine;

public class SplitAndLaunchObjectsOnEnable : MonoBehaviour
{
    public Transform ForwardAnchor;

    public float ForwardVelocity = 10f;
    public float OffsetVelocity = 6f;

    public float DestroyDuration = 8f;
    public float AngularVelocity = 6f;

    private IEnumerator ScaleOutAndDestroy(GameObject go)
    {
        yield return new WaitForSeconds(DestroyDuration);

        // The object may already have been destroyed during the wait, so the clean-up stops here.
        if (go == null) yield break;

        var colliders = go.GetComponentsInChildren<Collider>();

        foreach (var collider in colliders) Destroy(collider);

        // Making the body kinematic stops physics from moving it while it shrinks.
        if (go.GetComponent<Rigidbody>() != null) go.GetComponent<Rigidbody>().isKinematic = true;

        ScaleTo.PlayTween(go.transform, go.transform.localScale, 0.01f, 1.25f, 0.35f, false, false, true);

        // This 0.35 second delay matches the tween duration, so the object is destroyed once the
        // shrink is done.
        Destroy(go, 0.35f);
    }
    
    private void OnEnable()
    {
        var rigidBodies = GetComponentsInChildren<Rigidbody>();

        if (ForwardAnchor == null) ForwardAnchor = transform;

        var forward = ForwardAnchor.forward;
        var right = ForwardAnchor.right;
        var up = ForwardAnchor.up;

        foreach (var rd in rigidBodies)
        {
            // Unparenting lets each piece fly independently instead of following its old parent.
            rd.transform.parent = null;

            rd.isKinematic = false;

            // With the defaults, each piece gets 10 along forward, plus a random value between -6
            // and 6 along right and another along up.
            var vel = (forward * ForwardVelocity) + (right * Random.Range(-OffsetVelocity, OffsetVelocity)) + (up * Random.Range(-OffsetVelocity, OffsetVelocity));

            rd.velocity = vel;

            rd.angularVelocity = Random.onUnitSphere * AngularVelocity;

            StaticCoroutine.Do(ScaleOutAndDestroy(rd.gameObject));
        }
    }
}
