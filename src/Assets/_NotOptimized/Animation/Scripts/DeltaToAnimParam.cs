/*
 * Each frame, feeds the change in the rotation quaternion's x component into an animator float,
 * scaled by frame time, averaged with the previous frame's value and multiplied by scaleValue.
 */
using UnityEngine;
public class DeltaToAnimParam : MonoBehaviour
{
    float axis;
    float delta;
    float deltaLast;
    public Animator animator;
    public string paramName;
    public float scaleValue=1;

    void Start()
    {
        axis = transform.rotation.x;
    }

    void Update()
    {
        delta = ((axis - transform.rotation.x) * Time.deltaTime + deltaLast)/2;
        animator.SetFloat(paramName, delta * scaleValue);
        print(delta);

        axis = transform.rotation.x;
        deltaLast=delta;
    }
}
