using UnityEngine;

namespace Melbetix.SuperLucky.Effects
{
    /// <summary>
    /// Workaround for Unity particle system bug where particles aren't simulated when time scale = 0
    /// </summary>
    public class UnscaledTimeParticleSystem : MonoBehaviour
    {
        private ParticleSystem _particleSystem;
        private float _delta;

        private void Start()
        {
            _particleSystem = GetComponent<ParticleSystem>();
            if (_particleSystem == null)
            {
                Destroy(this);
            }
        }

        private void Update()
        {
            _delta = Time.timeScale < 0.01f ? Time.unscaledDeltaTime : Time.deltaTime;
            _particleSystem.Simulate(_delta, true, false);
        }
    }
}
