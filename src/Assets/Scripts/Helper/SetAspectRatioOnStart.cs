/*
 * Forces the Camera on this object to TargetRatio at Start; it does nothing if there is no camera.
 */
using UnityEngine;

public class SetAspectRatioOnStart : MonoBehaviour
{

    public float TargetRatio = 1f;

    void Start()
    {
        Camera c = GetComponent<Camera>();

        if(c != null)
        {
            c.aspect = TargetRatio;
        }
    }
}
