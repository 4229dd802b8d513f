/*
 * Spins the object about its local Z axis by AngularSpeedPerSec degrees each second.
 */
using UnityEngine;

public class FishRotator : MonoBehaviour
{
    public float AngularSpeedPerSec = 5.0f;

    void Start()
    {
    }

    void Update()
    {
        transform.Rotate(new Vector3(0.0f, 0.0f, Time.deltaTime * AngularSpeedPerSec));
    }
}
