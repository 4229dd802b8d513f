using Melbetix.SuperLucky.Gameplay.Player;
using UnityEngine;

[RequireComponent(typeof(ParticleSystem))]
public class DisableEmissionIfTooClose : MonoBehaviour
{
    public float Distance = 30;

    private ParticleSystem _particleSystem;
    private float _distanceSquared;
    private Camera _camera;
    private FireHazardController _fireController;

    // Use this for initialization
    private void Start()
    {
        _particleSystem = GetComponent<ParticleSystem>();

        if (_particleSystem == null)
        {
            Destroy(_particleSystem);
        }

        // Squared once so Update can compare against sqrMagnitude without a square root; Distance
        // 30 gives 900.
        _distanceSquared = Distance * Distance;
        _fireController = GetComponentInParent<FireHazardController>();
    }

    // Update is called once per frame
    private void Update()
    {
        if (_camera == null)
        {
            _camera = Camera.main;
            // No main camera yet; retry next frame.
            if (_camera == null)
            {
                return;
            }
        }

        float distanceSquared = (_camera.transform.position - transform.position).sqrMagnitude;
        // Emit only when the camera is farther than Distance; being exactly at the threshold
        // counts as too close.
        bool emission = distanceSquared > _distanceSquared;

        if (_particleSystem.enableEmission != emission)
        {
            // Also, have it disable injecting new particles onto the emitter if the parent is frozen (thanks fire)
            _particleSystem.enableEmission = emission && ((_fireController == null) || _fireController.EmissionEnabled);
        }
    }
}
