/*
 * Runs the end-of-level sequence when the player collides with this rope. The first collision
 * allowed by the game mode freezes the player, attaches them to the object hit, grants the first
 * reward tier whose height marker is below the player's head, and starts a coroutine. That
 * coroutine plays confetti and fireworks, sets _doneWithStuff after RiseDelay so FixedUpdate
 * starts lifting the balloon, then after EndLevelDelay loads the next scene. _triggered makes the
 * whole sequence run once.
 */
using Melbetix.Events;
using Melbetix.Unity.Audio;
using Melbetix.Unity.Config;
using Melbetix.SuperLucky;
using Melbetix.SuperLucky.Camera;
using Melbetix.SuperLucky.Config;
using Melbetix.SuperLucky.Global;
using Melbetix.SuperLucky.Gameplay.Pickups;
using Melbetix.SuperLucky.Gameplay.Player;
using System.Collections.Generic;
using UnityEngine;

public class LevelEndingRope : MonoBehaviour
{
    public const int BeatLevelScore = 100;
    public const float PlayerHeight = 2f;

    [System.Serializable]
    public class BonusReward
    {
        public PickupEffect PickupType;
        public float        EffectValue;

        public virtual void Trigger ()
        {
            WorldPickup.DoEffect(PickupType, PlayerController.Instance.transform, EffectValue, null);
        }
    }

    [System.Serializable]
    public class RopeReward : BonusReward
    {
        public string           Sfx;
        public int              FireworkCount;
        public List<BonusReward> BonusRewards = new List<BonusReward>();
        public Transform        HeightReference;

        public override void Trigger ()
        {
            base.Trigger ();
            for (int i=0; i<BonusRewards.Count; i++)
            {
                var rew = BonusRewards[i];
                rew.Trigger();
            } 
        }
    }

    public Transform _peak;

    [SerializeField]
    private string      _levelToTransitionTo;

    public float            InitialStep      = 4f;
    public float            StepDistance     = 2f;
    public float            LerpSpeed        = 4f;
    public float            ClosingDistance  = 0.25f;
    public int              TotalSteps       = 4;
    public string           ConfettiEffect   = "EndLevelConfetti";
    public float            ConfettiDelay    = 1f;
    public float            EndLevelDelay    = 2f;
    public Transform        ConfettiOrigin;
	public GameObject		Fireworks;

    public float RiseDelay = 1f;
    public float BalloonRiseAcceleration    = 10f;
    public float BalloonMaxRiseSpeed        = 10f;

    public Rigidbody        Balloon;
    public PlatformSineBobbing BobScript;
    public string           BallonRideActivateSound = "Vox_BalloonRide";
    public Transform        MaxGrabHeight;

    public List<RopeReward> Rewards = new List<RopeReward>();

    private bool            _triggered;
    
    private Vector3         _velocity;

    /// <summary>
    /// Set from the chosen reward's FireworkCount and used to scale the firework emission rate.
    /// </summary>
    private int             _stepsRemaining;

    private bool            _doneWithStuff;


    private void OnPlayerHit (PlayerCollisionEvent e)
    {
        if (!_triggered)
        {
            // When an active game mode forbids continuing, the hit is ignored and _triggered stays
            // false, so a later collision can still start the sequence.
            if (Game.ActiveMode != null && !Game.ActiveMode.CanContinueToNextLevel())
                return;

            Game.NotifySceneComplete();

            _triggered = true;

            // The player is turned to face world -Z and loses movement and input for the rest of
            // the sequence.
            Vector3 forward = Vector3.back;

            var visCtrl = e.Controller.GetComponent<PlayerVisualController>();
            visCtrl.SetAnimTrigger("EndLevelWave");
            visCtrl.SetLookForward (forward);
            visCtrl.enabled = false;

            e.Controller.transform.rotation = Quaternion.LookRotation(forward);
            e.Controller.GetComponent<PlayerHeadLookController>().ForcedLookTarget = Camera.main.transform;

            e.Controller.AddControlOverride (this);

            e.Controller.MovementEnabled = false;

            e.Controller.Input.InputEnabled = false;

            // The player rides along with the object hit, or with its VisualAnchor when it uses
            // AutomagicalSmoothPhysics.
            Transform parent = e.Other.transform;
            AutomagicalSmoothPhysics physics = parent.GetComponent<AutomagicalSmoothPhysics>();
            if (physics != null) parent = physics.VisualAnchor;
            e.Controller.transform.parent = parent;

            HelperFunctions.ToggleAllColliders (e.Controller.transform, false, true, false);

            //Start stuff

            Transform playerTransform = e.Controller.GetComponent<PlayerHeadLookController>().HeadTransformForward;
            // Tiers are checked in list order and only the first whose marker lies below the head
            // is granted; with markers at y 5 then y 10 and the head at 12, the y 5 tier wins.
            // _stepsRemaining stays 0 if none match.
            for (int i=0; i<Rewards.Count; i++)
            {
                var rew = Rewards [i];
                if (rew.HeightReference == null) continue;
                if (playerTransform.position.y > rew.HeightReference.position.y)
                {
                    _stepsRemaining = rew.FireworkCount;
                    rew.Trigger();
                    
                    if (!string.IsNullOrEmpty(rew.Sfx))
                        EffectUtil.PlayEffect(rew.HeightReference, rew.Sfx, false, false);
                    
                    // Just do some stupid animation to feedback what the player "picked up"
                    Go.to (rew.HeightReference, 0.35f, new GoTweenConfig ()
                        .scale (1.35f, true).setEaseType (GoEaseType.SineInOut).setIterations (-1, GoLoopType.PingPong));
                    break;
                }
            }

            // Keeps the player's height but takes the rope's X and Z; if that height is above
            // MaxGrabHeight, the whole position, X and Z included, snaps to that marker.
            Vector3 bindPos = e.Other.transform.position;
            bindPos.y = e.Controller.transform.position.y;
            if (MaxGrabHeight != null)
            {
                if (bindPos.y > MaxGrabHeight.position.y)
                {
                    bindPos = MaxGrabHeight.position;
                }
            }
            
            e.Controller.transform.position = bindPos;

            e.Controller.AddPositionLock (this);

            MelbetixAudio.PostEventAttached(BallonRideActivateSound, e.Controller.transform);

            StartCoroutine(DoConfettiAndThings());
        }

        
    }


    private void Start()
    {
        // Registers the collision handler for this object's events.
        this.RegisterEventHandler<PlayerCollisionEvent>(OnPlayerHit, true);
    }


    private System.Collections.IEnumerator DoConfettiAndThings ()
    {
        if (ConfettiOrigin != null)
        {
			// Fireworks and confetti play only when ConfettiOrigin is set.
			if (Fireworks != null)
			{
				Fireworks.SetActive(true);
                var fireWorkParticles = Fireworks.GetComponent<ParticleSystem>();
                // Spreads the firework count over one particle cycle; 6 fireworks over a 3 second
                // duration gives 2 per second.
                if (fireWorkParticles != null)
                    fireWorkParticles.emissionRate = (float)_stepsRemaining / fireWorkParticles.duration;
            }
            MelbetixAudio.PostEvent("EndOfLevelBalloon");
            EffectUtil.PlayEffect(ConfettiOrigin, ConfettiEffect);
        }

        // After RiseDelay the bobbing stops and FixedUpdate begins lifting the balloon.
        yield return new WaitForSeconds(RiseDelay);

        _doneWithStuff = true;
        if (BobScript != null)
            BobScript.enabled = false;
        
        yield return new WaitForSeconds(EndLevelDelay);

        // Clears the stored exit level before any scene change.
        var data = StaticData.Get<TeleportPlatform.ExitData>();
        data.ExitLevel = string.Empty;

        GameConfiguration.Instance.SendLevelEnd("Victory");

        // A reload flag replays the current level, demo mode requests exit, a hub level with a
        // target set transitions to it, and anything else opens the score screen with
        // _levelToTransitionTo, which may be empty.
        if (Melbetix.Unity.Config.ConfigUtility.IsBoolSet("reloadLevelAtEnd")) {
            GameHook.Instance.LoadScene(CheckpointManager.ActiveLevelName, GameHook.LoadType.Reload);
        } else if (Melbetix.Unity.Config.ConfigUtility.IsBoolSet("demo")) {
            GameHook.Instance.ShouldExit = true;
        } else if (!string.IsNullOrEmpty(_levelToTransitionTo) && 
                    GameConfiguration.Instance.ActiveLevelSettings.TypeOfLevel == LevelSettings.LevelType.Hub) {
            GameHook.Instance.LoadScene(_levelToTransitionTo, GameHook.LoadType.HubTransition);
        } else {
            GameHook.Instance.LoadScoreScreen(_levelToTransitionTo);
        }
    }

    private void FixedUpdate()
    {
        if (_triggered && _doneWithStuff && Balloon != null)
        {
            // Speed grows by BalloonRiseAcceleration per second up to BalloonMaxRiseSpeed; with
            // both at 10 it reaches top speed after one second.
            _velocity.y += BalloonRiseAcceleration * Time.deltaTime;
            _velocity.y = Mathf.Min(_velocity.y, BalloonMaxRiseSpeed);
            Balloon.MovePosition(Balloon.position + _velocity * Time.deltaTime);
            // TargetPositionFreezeTime is pushed one second past now on every step while the
            // balloon rises.
            CameraMotor.Instance.TargetPositionFreezeTime = Time.time + 1f;

        }
    }
}
