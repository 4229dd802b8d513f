/*
 * Gives the attached particle system a new random seed before it first plays, so copies of the
 * same effect do not look identical.
 */
using UnityEngine;
using Melbetix.Core;

namespace Melbetix.Superlucky.Effects
{
    public class RandomizeParticleSystem : MonoBehaviour
    {
        void Awake()
        {
            var ps = GetComponent<ParticleSystem>();
            if (ps == null)
                return;

           
            ps.Stop();
            ps.Clear();
            ps.randomSeed = (uint)Random.Range(0, 10000);
            // Restarts the simulation from time zero, including children, so it starts over with
            // the new seed.
            ps.Simulate(0, true, true);
            if (ps.main.playOnAwake)
            {
                ps.Play();       
            }
        }
    }
}
