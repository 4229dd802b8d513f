/*
 * Pulls a rigidbody back toward its starting position and rotation on every Update. Position uses
 * a spring force proportional to the displacement. Each enabled rotation axis gets a torque whose
 * direction comes from a small numeric gradient test in GetTorque.
 */
using UnityEngine;

public class PlatformBobbing : MonoBehaviour {
    public const float GradientStep = 1f;

    public bool RotateX = true;
    public bool RotateY = true;
    public bool RotateZ = true;

    public float Torque = 1f;
    public float Force = 1f;

    private Vector3 _initialPosition;
    private Quaternion _initialRotation;

    private void Start() {
        _initialPosition = transform.position;
        _initialRotation = transform.rotation;
    }

    /// <summary>
    /// Turns the current rotation one GradientStep degree each way about the local axis and checks
    /// which way brings axisForward closer to the goal; that sets the sign. The size is the current
    /// angle to the goal times Torque, so 10 degrees off with Torque 1 gives 10, and 0 degrees
    /// gives 0.
    /// </summary>
    private float GetTorque(Quaternion target, Vector3 axis, Vector3 axisForward) {
        Vector3 f = target * axisForward;
        Vector3 f1 = (GetComponent<Rigidbody>().rotation * Quaternion.AngleAxis(GradientStep, axis)) * axisForward;
        Vector3 f2 = (GetComponent<Rigidbody>().rotation * Quaternion.AngleAxis(-GradientStep, axis)) * axisForward;

        float angle1 = Vector3.Angle(f2, f);
        float angle2 = Vector3.Angle(f1, f);

        float angle = angle1 - angle2;

        float torque = Vector3.Angle(GetComponent<Rigidbody>().rotation * axisForward, f);
        return Mathf.Sign(angle) * Torque * torque;
    }


    private void Update() {
        Vector3 goalPos = _initialPosition;

        GetComponent<Rigidbody>().AddForce((goalPos - GetComponent<Rigidbody>().position) * Force);

        Quaternion goalRot = _initialRotation;
        Vector3 torque;
        torque = new Vector3();
        if (RotateX) {
            torque.x = GetTorque(goalRot, Vector3.right, Vector3.forward);
        }

        if (RotateY) {
            torque.y = GetTorque(goalRot, Vector3.up, Vector3.forward);
        }

        if (RotateZ) {
            // Z uses up as its probe vector because turning about forward leaves the forward
            // vector unchanged.
            torque.z = GetTorque(goalRot, Vector3.forward, Vector3.up);
        }

        // Relative torque matches GetTorque, which rotates about axes in the body's local space.
        GetComponent<Rigidbody>().AddRelativeTorque(torque);
    }
}
