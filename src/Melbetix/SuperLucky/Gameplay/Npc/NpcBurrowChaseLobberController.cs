/*
 * Drives an NPC that alternates between burrowing and surfacing to lob projectiles at its target.
 * Underground, DoUpdate hands control to the inherited burrow-chase logic. Above ground, Update
 * turns the motor toward the target and, whenever Time.time passes _nextAction, triggers the
 * attack animation and arms _beganBurrowAnim. Update then polls the animator each frame until its
 * base-layer state carries the "Transitioning" tag, fires the burrow trigger, and pushes
 * _nextAction out by _burrowFinishDuration. A mound object marks the surfacing spot: it is
 * replaced on each normal surfacing and released when the health state changes.
 */
using Melbetix.SuperLucky.Gameplay.Character;
using Melbetix.SuperLucky.Gameplay.Player;
using Melbetix.SuperLucky.Interactions;
using UnityEngine;

namespace Melbetix.SuperLucky.Gameplay.Npc
{
    public class NpcBurrowChaseLobberController : NpcBurrowChasingController
    {
        public Transform ProjectileLaunchAnchor;
        public GameObject Projectile;
        public GameObject MoundPrefab;

        public float MinimumLaunchSpeed = 20f;
        public float ProjectileLaunchDelay = .25f;

        public float RotationSpeed = 720;

        public Vector3 RayToTargetTraceOffset = Vector3.up;
        public float DelayAfterProjectileLaunch = .5f;

        public float MaximumWaitDurationWhenTargetIsHidden = 3;

        /// <summary>
        /// Mound spawned at the last surfacing point; only one is tracked at a time, and ClearMound
        /// releases it rather than destroying it directly.
        /// </summary>
        private GameObject _currentMound;
        /// <summary>
        /// Time.time after which the next attack may start; it starts at 0, so the first frame
        /// above ground with a target attacks at once.
        /// </summary>
        private float _nextAction;
        private bool _launchedProjectile;

        /// <summary>
        /// Set when an attack is triggered; while true, Update keeps polling for the animator's
        /// transition state so it can start burrowing.
        /// </summary>
        private bool _beganBurrowAnim;

        private bool _failedToSeeTarget;
        private float _failTime;

        [SerializeField]
        private float _burrowFinishDuration;

        [SerializeField]
        private string BurrowIntoGroundAnimTrigger;

        private string _projectileSfx = "Mole_Attack_Projectile_Throw";

        private Rigidbody _rb;

        protected override void Start()
        {
            base.Start();

            _rb = GetComponent<Rigidbody>();

            // The health handler is registered only when an NPC is present, but the mound is
            // created either way.
            if (NPC != null)
            {
                Events.RegisterEventHandler<HealthStateChangeEvent>(OnHealthStateChanged);
            }

            CreateMound();
        }

        public void CreateMound()
        {
            ClearMound();

            if (MoundPrefab != null)
            {
                _currentMound = Instantiate(MoundPrefab, transform.position, transform.rotation);
            }
        }

        public void ClearMound()
        {
            if (_currentMound != null)
            {
                // The mound is not destroyed here: a SelfDestruct component is added if absent and
                // enabled, and the reference is dropped so a repeated call does nothing.
                HelperFunctions.EnsureComponent<SelfDestruct>(_currentMound).enabled = true;
                _currentMound = null;
            }
        }

        private bool CheckIfAnimIsTransitioning()
        {
            NPCVisualElement visual = NPC.Visual;

            if (visual == null)
                return false;

            Animator animator = NPC.Visual.Animator;

            if (animator == null)
                return false;

            // Only layer 0 is inspected; a missing visual or animator counts as not transitioning,
            // so the burrow trigger is not sent in that case.
            if (animator.GetCurrentAnimatorStateInfo(0).IsTag("Transitioning"))
                return true;

            return false;
        }

        private void LaunchProjectile()
        {
            // No shot is fired while underground or without a target, even when the attack
            // callback arrives.
            if (NPC.Target == null || IsBurrowing())
                return;

            if (ProjectileLaunchAnchor == null)
                ProjectileLaunchAnchor = transform;

            if (Projectile != null)
            {
                GameObject projectile = Instantiate(Projectile, ProjectileLaunchAnchor.position, ProjectileLaunchAnchor.rotation);

                // Aims at the target's position at the moment of launch, passing
                // MinimumLaunchSpeed through to the helper.
                HelperFunctions.LaunchAt(projectile.transform, NPC.Target.transform.position, true, MinimumLaunchSpeed);

                EffectUtil.PlayEffect(this, _projectileSfx);
            }
        }

        private void OnAttack()
        {
            // Routes the attack callback to LaunchProjectile, which applies the target and burrow
            // checks.
            LaunchProjectile();
        }

        protected void OnHealthStateChanged(HealthStateChangeEvent e)
        {
            // Any health state change drops the current mound, whatever the new state is.
            ClearMound();
        }

        private void UpdateBurrowingAnim()
        { 
            // The flag is cleared only once the transition tag is seen, so the burrow trigger is
            // sent once per attack, and the next attack waits _burrowFinishDuration from that
            // moment.
            if (CheckIfAnimIsTransitioning())
            {
                _beganBurrowAnim = false;
                _nextAction = Time.time + _burrowFinishDuration;

                NPC.Visual.TriggerAnim(BurrowIntoGroundAnimTrigger);
            }
        }

        private void UpdateAboveGround(float deltaTime)
        {
            if (NPC.Target != null)
            {
                Vector3 dir = NPC.Target.transform.position - NPC.transform.position;

                if (NPC.LookRotationIsHorizontal)
                    dir.y = 0;

                // Turns at most RotationSpeed degrees per second; with 720 and a 1/60 s frame,
                // that is 12 degrees per frame.
                NPC.ActiveMotor.Rotation = Quaternion.RotateTowards(NPC.ActiveMotor.Rotation, Quaternion.LookRotation(dir), RotationSpeed * Time.deltaTime);

                if (Time.time > _nextAction)
                {
                    _launchedProjectile = true;
                    // This delay is later overwritten by UpdateBurrowingAnim with the burrow
                    // finish time once the transition state is reached.
                    _nextAction = Time.time + DelayAfterProjectileLaunch;

                    NPC.Visual.TriggerAttack();

                    _beganBurrowAnim = true;
                }
            }
        }

        protected override void OnBurrowStateChanged(bool forced)
        {
            // The body is rendered only while above ground.
            SetRenderState(!IsBurrowing());

            // A forced surfacing unlocks the rigidbody and disables the first child Animator,
            // leaving the body to physics; this happens only when a Rigidbody exists.
            if (!IsBurrowing() && forced)
            {
                if (_rb != null)
                {
                    _rb.constraints = RigidbodyConstraints.None;

                    GetComponentInChildren<Animator>().enabled = false;
                }
            }
            else if (!IsBurrowing())
            {
                // A normal surfacing places a fresh mound and freezes all rigidbody axes; going
                // underground changes only the render state.
                CreateMound();

                if (_rb != null)
                    _rb.constraints = RigidbodyConstraints.FreezeAll;
            }
        }



        protected override void Update()
        {
            base.Update();

            // Surface behaviour runs here rather than in DoUpdate, because DoUpdate forwards to
            // the base logic only while burrowing.
            if (!IsBurrowing())
                UpdateAboveGround(Time.deltaTime);

            if (_beganBurrowAnim)
                UpdateBurrowingAnim();
        }

        public override void DoUpdate(float deltaTime)
        {
            // Above ground, the inherited update is skipped entirely.
            if (IsBurrowing())
                base.DoUpdate(deltaTime);
        }
    }



}
