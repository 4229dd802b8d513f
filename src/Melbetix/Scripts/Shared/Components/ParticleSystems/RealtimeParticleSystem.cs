using UnityEngine;
using System.Collections.Generic;

// simulates this particle system in real time
public class RealtimeParticleSystem : MonoBehaviour
{
    List<ParticleSystem> _particleSystems = new List<ParticleSystem>();

    private void Start()
    {
        _particleSystems.AddRange( GetComponentsInChildren<ParticleSystem>() );
        _particleSystems.AddRange( GetComponents<ParticleSystem>() );
    }

    private void Update()
    {
        float deltaTime = Time.unscaledDeltaTime;

        for (int i = 0; i < _particleSystems.Count; ++i)
        {
            ParticleSystem ps = _particleSystems[i];
            if (ps == null)
            {
                continue;
            }

            ps.Simulate( deltaTime );
        }
    }
}
