/*
 * Adds extra gravity, scaled by Modifier, to a non-kinematic Rigidbody each physics step. For
 * example, a modifier of 1 adds another full Physics.gravity.
 */
using UnityEngine;

public class GravityModifier : MonoBehaviour
{
    [SerializeField]
    private float _modifier;

    public float Modifier
    {
        get { return _modifier; }
        set { _modifier = value; }
    }

    private void FixedUpdate()
    {
        if(GetComponent<Rigidbody>() != null && !GetComponent<Rigidbody>().isKinematic)
        {
            GetComponent<Rigidbody>().velocity += Physics.gravity * _modifier * Time.deltaTime;
        }
    }
}
