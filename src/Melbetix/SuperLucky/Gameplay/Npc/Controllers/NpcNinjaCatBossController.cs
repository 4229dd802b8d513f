/*
 * Spawns clones on a timer during the boss update: DoUpdate compares the time with the next spawn
 * time, then SpawnClones instantiates one clone at the boss's pose for each spline and initialises
 * it with the boss, that spline and the shared line renderer.
 */
using System.Collections.Generic;
using Melbetix.SuperLucky.Effects;
using Melbetix.SuperLucky.Gameplay.Character;
using UnityEngine;

namespace Melbetix.SuperLucky.Gameplay.Npc.Controllers
{
    // The ninja cat boss: every CloneInterval seconds it sends out one clone along each of its splines.
    public class NpcNinjaCatBossController : NPCControllerElement
    {
        public NpcNinjaCatCloneController ClonePrefab;
        public List<Spline> CloneSplines = new List<Spline>();
        public LineRenderer3D CloneLine;
        public float CloneInterval = 4f;
        private float _nextClones;

        public override void DoUpdate(float deltaTime)
        {
            // _nextClones starts at 0, so the first update spawns at once; UpdatePassive runs on
            // every update either way.
            if (Time.time >= _nextClones)
            {
                _nextClones = Time.time + CloneInterval;
                SpawnClones();
            }
            UpdatePassive(deltaTime);
        }

        public void SpawnClones()
        {
            // Without a prefab nothing spawns, but the timer still advances.
            if (ClonePrefab == null)
                return;
            foreach (var spline in CloneSplines)
            {
                var clone = Instantiate(ClonePrefab, transform.position, transform.rotation);
                clone.Init(this, spline, CloneLine);
            }
        }
    }
}
