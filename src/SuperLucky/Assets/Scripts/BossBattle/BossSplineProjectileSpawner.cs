/*
 * Spawns and launches boss spline projectiles from animation-driven calls. Setter methods pick the
 * anchor, prefab and spline indices. DrawProjectile instantiates a projectile parented to the
 * chosen anchor, and LaunchProjectile detaches it and starts it along the chosen spline. Each
 * anchor holds at most one drawn projectile until launch, so for one anchor index the calls must
 * go: set indices, draw, then launch. Drawn projectiles are tracked so that Splode or
 * DestroyProjectiles can fizzle the ones still alive, and a projectile returning to its source
 * makes the attached AnimationActionController respond with the configured response.
 */
using System.Collections.Generic;
using Melbetix.SuperLucky.Effects;
using Melbetix.SuperLucky.Sequences;
using Melbetix.Unity.Debug;
using UnityEngine;

namespace Melbetix.SuperLucky.Gameplay.BossBattle
{
    public class BossSplineProjectileSpawner : MonoBehaviour
    {
        [SerializeField]
        private Spline[] _splines;
        [SerializeField]
        private Spline _returnSpline;
        [SerializeField]
        private Transform[] _spawnAnchors;
        [SerializeField]
        private GameObject[] _projectilePrefabs;
        /// <summary>
        /// One slot per anchor, holding a drawn projectile until it is launched; a null slot means
        /// the anchor is free.
        /// </summary>
        private GameObject[] _spawnedProjectiles;
        [SerializeField]
        private string _projectileReturnedResponse;
        [SerializeField]
        private EffectData _deathEffect;

        // animation animatable props
        private int _anchorIndex;
        private int _projectileIndex;
        private int _splineIndex;
        private AnimationActionController _controller;

        /// <summary>
        /// Drawn and launched projectiles; destroyed ones compare as null in Unity and are pruned
        /// before each add.
        /// </summary>
        private List<BossSplineProjectile> _activeProjectiles = new List<BossSplineProjectile>();

        private void Awake()
        {
            // Sized from the anchors, so _anchorIndex must stay below _spawnAnchors.Length or
            // indexing throws.
            _spawnedProjectiles = new GameObject[_spawnAnchors.Length];
        }

        private void Start()
        {
            _controller = GetComponent<AnimationActionController>();
        }

        private void OnProjectileReturned()
        {
            if(_controller != null)
            {
                _controller.RespondTo(_projectileReturnedResponse);
            }
        }

        public void Splode()
        {
            DestroyProjectiles();
            if (_deathEffect != null)
            {
                _deathEffect.DoEffects(transform.position, transform.rotation, true);
            }
            Destroy(gameObject);
        }

        //
        // Animatable Stuff
        //

        public void SetAnchorIndex(int index)
        {
            _anchorIndex = index;
        }

        public void SetProjectileType(int index)
        {
            _projectileIndex = index;
        }

        public void SetSplineIndex(int index)
        {
            _splineIndex = index;
        }

        public void DrawProjectile()
        {
            var prefab = _projectilePrefabs[_projectileIndex];
            if (prefab == null)
            {
                DebugMelbetix.LogErrorFormat("NULL projectile prefab at {0} on {1}", _projectileIndex, name);
                return;
            }
            var anchor = _spawnAnchors[_anchorIndex];
            if(anchor == null)
            {
                DebugMelbetix.LogErrorFormat("NULL anchor at {0} on {1}", _anchorIndex, name);
                return;
            }
            // Drawing twice at one anchor without launching is refused, so the first projectile is
            // not lost from its slot.
            if(_spawnedProjectiles[_anchorIndex] != null)
            {
                DebugMelbetix.LogErrorFormat("Drawing prefab at {0} on {1} when it already has a projectile!", _anchorIndex, name);
                return;
            }

            var projectile = Instantiate(prefab, anchor.position, anchor.rotation);
            projectile.transform.parent = anchor;
            _spawnedProjectiles[_anchorIndex] = projectile;

            var sp = projectile.GetComponent<BossSplineProjectile>();
            if(sp != null)
            {
                // Prunes destroyed entries first, so the list does not grow across many draws.
                BringOutTheDead();
                _activeProjectiles.Add(sp);
            }
        }

        public void LaunchProjectile()
        {
            var spline = _splines[_splineIndex];
            if (spline == null)
            {
                DebugMelbetix.LogErrorFormat("NULL spline at {0} on {1}", _splineIndex, name);
                return;
            }
            var projectile = _spawnedProjectiles[_anchorIndex];
            if (projectile == null)
            {
                DebugMelbetix.LogErrorFormat("No prefab to launch at anchor {0} on {1}", _anchorIndex, name);
                return;
            }
            var spp = projectile.GetComponent<BossSplineProjectile>();
            if (spp == null)
            {
                DebugMelbetix.LogErrorFormat("Projectile {0} does not have a BossSplineProjectile component!", projectile.name);
                // A drawn object without the projectile component cannot fly, so it is removed
                // instead of being left in the slot.
                Destroy(projectile);
                return;
            }
            spp.HitSourceAction += OnProjectileReturned;
            // Freeing the slot lets the same anchor draw again, and unparenting lets the
            // projectile move in world space instead of with the anchor.
            _spawnedProjectiles[_anchorIndex] = null;
            spp.transform.parent = null;
            spp.SetSpline(spline);
            spp.SetReturnSpline(_returnSpline);
            // Called last, after both splines are set, because it gives the projectile its
            // positive direction and starts its movement.
            spp.DoAttack();
        }

        private void BringOutTheDead()
        {
            for (int i = _activeProjectiles.Count - 1; i >= 0; i--)
            {
                if(_activeProjectiles[i] == null)
                {
                    _activeProjectiles.RemoveAt(i);
                }
            }
        }

        public void DestroyProjectiles()
        {
            for (int i = 0; i < _activeProjectiles.Count; ++i)
            {
                var prj = _activeProjectiles[i];
                // Projectiles that are already destroyed, or that finished earlier this frame, are
                // skipped so their fizzle effect does not play twice.
                if(prj == null || prj.DidSplode)
                {
                    continue;
                }
                prj.Fizzle();
            }
            _activeProjectiles.Clear();
        }
    }
}
