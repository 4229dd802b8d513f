/*
 * Each physics step, eases a non-kinematic rigidbody's angular velocity toward a target that grows
 * with the remaining per-axis Euler angle, so the body turns back toward the identity rotation.
 */
using UnityEngine;

public class FaceUpright : MonoBehaviour
{
    private void FixedUpdate()
    {
        if (GetComponent<Rigidbody>().isKinematic)
            return;

        Vector3 targetEuler = Quaternion.identity.eulerAngles;

        Vector3 currentEuler = transform.rotation.eulerAngles;
        // DeltaAngle gives the signed shortest difference, so 350 toward 0 yields +10, not -350.
        Vector3 difference = new Vector3(Mathf.DeltaAngle(currentEuler.x, targetEuler.x),
            Mathf.DeltaAngle(currentEuler.y, targetEuler.y),
            Mathf.DeltaAngle(currentEuler.z, targetEuler.z));
        Vector3 desiredAngularVelocity = difference * Mathf.Deg2Rad * 100;

        Vector3 currentAngularVelocity = GetComponent<Rigidbody>().angularVelocity;
        // A 10 degree error asks for about 17.45 rad/s, but each step may change velocity by at
        // most 50 per second.
        GetComponent<Rigidbody>().angularVelocity = Vector3.MoveTowards(currentAngularVelocity, desiredAngularVelocity, Time.deltaTime * 50);
    }
}
