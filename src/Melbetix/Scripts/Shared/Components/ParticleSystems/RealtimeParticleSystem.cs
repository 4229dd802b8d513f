/*
 * Collects the particle systems on this object and its children at Start, then advances them each
 * frame by unscaled frame time, so they keep moving at real speed when the time scale is slowed or
 * paused.
 */
using UnityEngine;
using System.Collections.Generic;
using System.Linq;

// simulates this particle system in real time
public class RealtimeParticleSystem : MonoBehaviour
{
    List<ParticleSystem> _particleSystems = new List<ParticleSystem>();

    private void Start()
    {
        _particleSystems.AddRange( GetComponentsInChildren<ParticleSystem>().Where( p => p.gameObject != gameObject ) );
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

            // Children are already listed separately, so withChildren is false to keep a nested
            // system from advancing twice in one frame.
            ps.Simulate( deltaTime, false, false );
        }
    }
}
