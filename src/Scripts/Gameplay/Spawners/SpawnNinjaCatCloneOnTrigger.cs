/*
 * Listens for a named shared trigger from Start. Each time the trigger fires, it instantiates the
 * clone prefab at this transform's position and rotation. It then hands the clone the origin
 * transform, spline and line renderer, and optionally makes the clone invulnerable.
 */
using Melbetix.SuperLucky.EditorHelpers;
using Melbetix.SuperLucky.Gameplay.Npc.Controllers;
using Melbetix.SuperLucky.Effects;
using Melbetix.Unity.Events;
using UnityEngine;

namespace Melbetix.SuperLucky.Gameplay.Spawners {
    public class SpawnNinjaCatCloneOnTrigger : MonoBehaviour {
        /// <summary>
        /// The name of the shared trigger passed to SharedTrigger.Listen in Start.
        /// </summary>
        [SerializeField] [SharedTrigger(VisualLinkType.Trigger, false)] private string _triggerToListenFor;
        [SerializeField] private NpcNinjaCatCloneController _clonePrefab;
        [SerializeField] private Spline _slineToFollow;
        [SerializeField]
        [Tooltip("The location at which the Ninja Cat will always rotate to face and if a line render is specified the point at which it will render to.")]
        private Transform _originTransform;
        [SerializeField] private LineRenderer3D _lineRenderer;
        [SerializeField]
        [Tooltip("If true the Ninja Cat will spawn with a shield around it that damages the player.")]
        private bool _invulnerableOnSpawn;

        void Start() {
            SharedTrigger.Listen(this, OnTrigger, _triggerToListenFor);
        }

        void OnTrigger() {
            if (_clonePrefab != null) {
                // No limit is applied, so every firing creates another clone.
                NpcNinjaCatCloneController instance = Instantiate(_clonePrefab, transform.position, transform.rotation);
                // Init runs before MakeInvulnerable, so the clone is set up before the shield is
                // applied.
                instance.Init(_originTransform, _slineToFollow, _lineRenderer);

                if (_invulnerableOnSpawn) {
                    instance.MakeInvulnerable();
                }
            }
        }
    }
}
