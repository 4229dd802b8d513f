/*
 * Fires falling boss projectiles at the player, or at a TargetProvider's transform, either one at
 * a time or as a timed barrage, when the laser-emitter base drives SetLaserActive. LaunchSingle
 * chooses a prefab from the projectile index, the meta state and the small-variant flag, spawns it
 * at the launch origin, and computes a ground-level landing point with sideways scatter.
 * Projectiles that carry BossProjectileFalling are handed that target, the speed override and a
 * return target, and are kept in a list so FizzleProjectiles can cancel them all at once.
 * BossBarrageLauncherGroup pushes the index, the speed and the target provider into these
 * launchers.
 */
using System.Collections;
using System.Collections.Generic;
using Melbetix.SuperLucky.Effects;
using Melbetix.SuperLucky.Gameplay.Obstacles.Lasers;
using Melbetix.SuperLucky.Gameplay.Player;
using Melbetix.SuperLucky.Sequences;
using UnityEngine;

namespace Melbetix.SuperLucky.Gameplay.BossBattle
{
    public class BossBarrageLauncher : BaseLaserEmitter
    {
        [SerializeField]
        private int _projectileCount = 3;

        [SerializeField]
        private float _launchRate = 2F;

        [SerializeField]
        private Transform _launchOrigin;

        [SerializeField]
        private List<GameObject> _projectilePrefabs = new List<GameObject>();

        [SerializeField]
        private List<GameObject> _smallProjectilePrefabs = new List<GameObject>();

        [SerializeField]
        private float _horizontalOffsetRadius = 2F;

        [SerializeField]
        private Vector3 _fixedTargetOffset;

        [SerializeField]
        private TargetProvider _targetProvider;

        [SerializeField]
        private Animator _animator;

        [SerializeField]
        private string _launchTrigger;

        [SerializeField]
        private EffectData _launchEffect;

        [SerializeField]
        private Transform _returnTarget;

        /// <summary>
        /// When true, activation fires a whole timed barrage; otherwise it fires one projectile.
        /// </summary>
        [SerializeField]
        private bool _barrageOnLaserActivation;

        [SerializeField]
        [Tooltip("Whether or not we have to be turned off before we can fire again. Should only be used on cannons that will be affected by an animator.")]
        private bool _requireStateChangeToActivate;

        [SerializeField]
        [Tooltip("Whether or not to use the direction the cannon is facing to determine the position, rather than just picking a point relative to the player.")]
        private bool _canOnlyFireForward;

        [SerializeField]
        private bool _useSmallProjectile;

        /// <summary>
        /// Index into _projectilePrefabs and _smallProjectilePrefabs, set by SetProjectileIndex; it
        /// is not range-checked here.
        /// </summary>
        private int _projectileIndex;

        /// <summary>
        /// Last value passed to SetLaserActive; it is only consulted when
        /// _requireStateChangeToActivate is set.
        /// </summary>
        private bool _wasActive;

        private AnimationActionController _actionController;

        /// <summary>
        /// Only launches whose prefab has BossProjectileFalling are listed here; the list is
        /// emptied only by FizzleProjectiles.
        /// </summary>
        private List<BossProjectileFalling> _activeProjectiles = new List<BossProjectileFalling>();

        private bool _metaState;

        /// <summary>
        /// Passed unchanged to every tracked projectile; the default of -1 is forwarded as is.
        /// </summary>
        private float _speedOverride = -1F;

        public void SetTargetProvider (TargetProvider provider)
        {
            _targetProvider = provider;
        }

        public void FizzleProjectiles()
        {
            foreach (BossProjectileFalling projectile in _activeProjectiles)
            {
                // Entries for projectiles that have already been destroyed compare equal to null
                // and are skipped.
                if (projectile == null)
                {
                    continue;
                }
                projectile.Fizzle();
            }
            _activeProjectiles.Clear();
            // Also ends any barrage coroutine in progress, so no further projectiles spawn after a
            // fizzle.
            StopAllCoroutines();
        }

        public void SetProjectileIndex(int value)
        {
            _projectileIndex = value;
        }

        private void Start()
        {
            _actionController = GetComponentInParent<AnimationActionController>();
        }

        private IEnumerator DoAttackRoutine()
        {
            if (_projectileCount <= 0)
            {
                yield break;
            }

            // A zero or negative rate cannot pace a barrage, so only one projectile fires,
            // whatever the count.
            if (_launchRate <= 0F)
            {
                LaunchSingle();
                yield break;
            }

            int remaining = _projectileCount;
            // Starting at 1 makes the first projectile fire on the very first frame. With rate 2
            // and frames of 0.1 s, it goes 1.2 (fire, 0.2), 0.4, 0.6, 0.8, then about 1.0 (fire),
            // which is one launch about every half second. At most one launch happens per frame,
            // however large rate times deltaTime gets.
            float toLaunch = 1F;

            while (remaining > 0)
            {
                toLaunch += _launchRate * Time.deltaTime;
                if (toLaunch >= 1F)
                {
                    toLaunch -= 1F;
                    remaining -= 1;
                    LaunchSingle();
                }
                yield return null;
            }
        }

        public void LaunchSingle()
        {
            if (_launchOrigin == null || PlayerController.Instance == null)
            {
                return;
            }

            int projectileIndex = _projectileIndex;
            // In meta state, index 0 becomes 1 and any other index becomes 0, provided at least
            // two prefabs exist.
            if (_metaState && _projectilePrefabs.Count > 1)
            {
                if (projectileIndex != 0)
                {
                    projectileIndex = 0;
                }
                else
                {
                    projectileIndex = 1;
                }
            }

            GameObject prefabToSpawn = _projectilePrefabs[projectileIndex];

            if (_useSmallProjectile && projectileIndex < _smallProjectilePrefabs.Count)
            {
                // A null small-variant entry falls back to the regular prefab.
                prefabToSpawn = _smallProjectilePrefabs[projectileIndex] ?? prefabToSpawn;
            }

            if (prefabToSpawn == null)
            {
                return;
            }

            if (_animator != null && !string.IsNullOrEmpty(_launchTrigger))
            {
                _animator.SetTrigger(_launchTrigger);
            }
            if (_launchEffect != null)
            {
                _launchEffect.DoEffects(_launchOrigin.position, _launchOrigin.rotation, true);
            }
            GameObject projectile = Instantiate(prefabToSpawn, _launchOrigin.position, _launchOrigin.rotation);

            Vector3 target = PlayerController.Instance.transform.position;
            if (_targetProvider != null)
            {
                Transform targetTransform = _targetProvider.GetTargetTransform();
                if (targetTransform != null)
                {
                    target = targetTransform.position;
                }
            }
            if (_canOnlyFireForward)
            {
                // Keeps only the part of the target offset along the launcher's forward axis, so
                // the shot lands straight ahead of the cannon at the target's distance.
                target = transform.position + Vector3.Project(target - transform.position, transform.forward);
            }
            // Height comes from the player's last ground contact, even when a provider supplied
            // the target.
            target.y = PlayerController.Instance.LastGroundContactPosition.y;
            target += _fixedTargetOffset;
            // Random lateral scatter along the launcher's right axis, within plus or minus
            // _horizontalOffsetRadius.
            target += transform.right * Random.Range(-_horizontalOffsetRadius, _horizontalOffsetRadius);

            BossProjectileFalling proj = projectile.GetComponent<BossProjectileFalling>();
            if (proj != null)
            {
                proj.SetTargetPosition(target);
                proj.SetSpeedOverride(_speedOverride);
                proj.SetReturnTarget(_returnTarget != null ? _returnTarget : transform);
                _activeProjectiles.Add(proj);
            }
            else
            {
                // Prefabs without BossProjectileFalling are launched directly toward the target
                // and are not tracked, so FizzleProjectiles cannot reach them.
                HelperFunctions.LaunchAt(projectile.transform, target, true, 5F);
            }
        }

        public void LaunchBarrage()
        {
            StartCoroutine(DoAttackRoutine());
        }

        public override void SetLaserActive(bool beActive)
        {
            // With this flag set, repeated calls with the same value are ignored, so the launcher
            // must be turned off before it can fire again.
            if (_requireStateChangeToActivate && _wasActive == beActive)
            {
                return;
            }

            _wasActive = beActive;
            // Deactivation only records the state and never stops projectiles already in flight.
            if (beActive)
            {
                if (_barrageOnLaserActivation)
                {
                    LaunchBarrage();
                }
                else
                {
                    LaunchSingle();
                }
            }
        }

        public override void SetMetaState(bool state)
        {
            base.SetMetaState(state);
            _metaState = state;
        }

        /// <summary>
        /// Unlike SetMetaState, this override does not call the base method.
        /// </summary>
        public override void SetUseSmallVariant(bool state)
        {
            _useSmallProjectile = state;
        }

        public void SetSpeedOverride(float speed)
        {
            _speedOverride = speed;
        }
    }
}
