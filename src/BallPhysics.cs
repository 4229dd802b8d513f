using UnityEngine;

// A thrown or dropped ball-like body that can track its bounces: ActivateBounceTracking counts the ground hits after a delay.
public class BallPhysics : MonoBehaviour
{
    public int Bounces { get; private set; }
    private float _trackFrom = float.MaxValue;

    public void ActivateBounceTracking(float delay)
    {
        Bounces = 0;
        _trackFrom = Time.time + delay;
    }

    private void OnCollisionEnter(Collision collision)
    {
        if (Time.time >= _trackFrom)
            Bounces++;
    }
}
