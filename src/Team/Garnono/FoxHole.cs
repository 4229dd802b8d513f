/*
 * Moves the player into a hole and then either loads another scene or warps them to a target
 * transform, and plays the matching exit where they arrive. Start registers the jump and burrow
 * handlers, waits for the player, and runs DoExit when the checkpoint's stored exit position sits
 * on this hole. Collisions and the jump or burrow events lead to DoEnter. Update then runs
 * UpdateEnter or UpdateEnter's mirror, UpdateExit, each frame until the player's animator leaves
 * its "Transitioning" state. CurrentAction is the shared gate: DoEnter and DoExit only start from
 * None, so a sequence cannot begin while another is running.
 */
using UnityEngine;
using System;
using System.Collections;
using Melbetix.SuperLucky;
using Melbetix.Unity;
using Melbetix.SuperLucky.Camera;
using Melbetix.SuperLucky.Gameplay.Player;
using Melbetix.SuperLucky.Gameplay.Context;
using Melbetix.SuperLucky.Achievements;
using Melbetix.SuperLucky.Global;
using Melbetix.SuperLucky.Ui;
using Melbetix.Unity.Config;
using Melbetix.Unity.Debug;
using Melbetix.SuperLucky._Old.Checkpoint;

/// <summary>
/// Builds on PlayerControlOverride for TakeControl, ReleaseControl and IsControllingPlayer. Update
/// only advances an Enter or Exit while IsControllingPlayer is true.
/// </summary>
public class FoxHole : PlayerControlOverride
{
    /// <summary>
    /// Enter and Exit animate the player. Destroying is held during DoDestroySequence's wait, so
    /// DoEnter and DoExit both refuse to start during the countdown.
    /// </summary>
    public enum FoxHoleAction
    {
        None,
        Enter,
        Exit,
        Destroying,
    }

    /// <summary>
    /// CheckForEnter ignores collisions until this many seconds after _startTime. For example,
    /// Start at t=10 blocks entry until t=10.2. DoEnter and DoExit also reset _startTime.
    /// </summary>
    public const float MinimumLifeDurationBeforePlayerCanEnter = 0.2f;

    [Header("Camera")]
    [SerializeField] private FlatScreenCameraSettings _destinationFlatScreenCameraSettings;

    [Header("Animations")]
    public string EnterPlayerAnimation;

    public string EnterFinishAnimation;

    public string ExitPlayerAnimation;

    public string SelfEnterAnimation;

    public string SelfEnterResetAnimation;

    public string SelfExitAnimation;

    public Animator Animator;

    public Animator ClosedAnimator;

    public GameObject OpenObject;

    public GameObject ClosedObject;

    /// <summary>
    /// These are only switched off in Start, when the checkpoint reset info says the hole was
    /// closed.
    /// </summary>
    public GameObject[] ToDisableIfClosed;

    [Tooltip("Plays when Enter is triggered (Note: Springboard is actually an Enter")]
    public string EnterEffect;

    /// <summary>
    /// OnEnterFinished fades the camera out over this time and schedules DoWarp 0.1 s later. With
    /// 0.35 the warp runs at 0.45 s, after the fade has finished.
    /// </summary>
    public float FadeOutDuration = 0.35f;

    public float FadeInDuration = 0.35f;

    /// <summary>
    /// UpdateExit fires the "Close" trigger and CloseEffect once, as soon as this many seconds have
    /// passed since DoExit.
    /// </summary>
    public float ExitEffectDelay = 0.5f;

    [Tooltip("If we transition to falling (bool), this is the effect the player will make after they exit and hit the ground.")]
    public string ExitLandEffect;
    public string ExitStartEffect;

    [Tooltip("Called when we enter a foxhole and begin transitioning to new scene.  Used to turn down sound volumes as we transition.")]
    public string SceneEnterEffect = "Foxhole_Scene_Enter";

    [Tooltip("Called when we exit a foxhole and enter an inside scene.  Used to setup sounds for foxhole/underground scenes.")]
    public string SceneEnterInsideEffect = "Foxhole_Scene_Enter_Inside";

    public string TransportEnterEffect = "FoxholeTransport_Enter";

    public string TransportExitEffect = "FoxholeTransport_Exit";

    public string CloseEffect = "Foxhole_Close_Effect";

    /// <summary>
    /// This is the divisor for the entry lerp. Zero or a negative value makes progress 1 at once,
    /// so the player snaps to Position.
    /// </summary>
    public float EnterMoveDuration = 1f;

    /// <summary>
    /// Start forces this false when no destination is set. Entering clears it when
    /// CloseUponEntering is set, and finishing an exit clears it unless _reentryAllowed.
    /// </summary>
    public bool CanBeEntered = true;

    public Transform PositionOverride;

    /// <summary>
    /// TargetLevel takes precedence over TargetTransform, both for the enter effect and in
    /// OnEnterFinished.
    /// </summary>
    public string TargetLevel;

    /// <summary>
    /// After the scene load is requested, this is written to CheckpointManager.ExitOverride.
    /// </summary>
    public string TargetAnchorID;

    public Transform TargetTransform;

    public bool OverrideGroundPosition;

    /// <summary>
    /// While entering a jump-triggered hole, this is added to _jumpOffset every frame. At 10 units
    /// up per second, one second of entry lifts the player about 10 units above the lerp path.
    /// </summary>
    public Vector3 JumpVelocity = Vector3.up * 10f;

    /// <summary>
    /// When set, Start leaves the open and closed objects as they are and keeps the hole active.
    /// UpdateExit forces the default state each frame and sets the landing effect. The destroy
    /// check also stops treating the hole as closed.
    /// </summary>
    public bool TransitionsToFalling;

    public bool OnlyTriggersOnJump;

    /// <summary>
    /// Compared as a squared distance: the default 2 is checked against a sqrMagnitude of 4.
    /// </summary>
    public float MaximumTriggerRadius = 2f;

    [SerializeField] private bool _onlyTriggersOnBurrow;

    [SerializeField] private bool _reentryAllowed;

    public bool CloseUponEntering;

    public bool DestroyOnExit;

    [SerializeField] private bool _shouldWarpCamera = true;

    public string DestroyEffect = string.Empty;

    public float TimeBeforeDestruction = 0.5f;


    /// <summary>
    /// Accumulates JumpVelocity during a jump entry and is added on top of the lerped position.
    /// DoEnter zeroes it.
    /// </summary>
    private Vector3 _jumpOffset;

    /// <summary>
    /// The player's position when the Enter or Exit began. It is the start point of the entry lerp.
    /// </summary>
    private Vector3 _startPosition;

    /// <summary>
    /// Set by Start, DoEnter and DoExit. It is the reference for the 0.75 s transition grace, the
    /// 0.2 s entry window, the lerp progress and ExitEffectDelay.
    /// </summary>
    private float _startTime;

    private float _spawnTime;

    private bool _started;

    private bool _hasTriggeredExitEffects;


    private Quaternion _targetRotation;

    private Vector3 _groundTracePosition;

    private FoxHoleAction _currentAction;

    /// <summary>
    /// Blocks CheckForEnter until the player has left the trigger radius. It is set in Start when
    /// the player is already near and by DoEnter and DoExit, and Update clears it while idle. A
    /// player who arrives on a hole does not fall straight back in.
    /// </summary>
    private bool _wasPlayerNear;

    /// <summary>
    /// The point the player is moved to and measured against: PositionOverride if assigned,
    /// otherwise this object.
    /// </summary>
    public Vector3 Position
    {
        get
        {
            if (PositionOverride != null)
            {
                return PositionOverride.position;
            }

            return this.transform.position;
        }
    }

    public FoxHoleAction CurrentAction
    {
        get { return _currentAction ;}
        set { _currentAction = value; }
    }

    /// <summary>
    /// Gets its result in two stages. For the first 0.75 s after _startTime it returns true
    /// unconditionally. After that it needs the player, the visual and the animator, and the
    /// current base-layer state must be tagged "Transitioning". A missing link returns false, which
    /// UpdateEnter and UpdateExit treat as the end of the sequence.
    /// </summary>
    private bool CheckIfPlayerIsTransitioning()
    {
        // NOTE: We need to add a window of time where the player test will still return true.
        // 			  Breaches, for instance, relies on a foxhole entering animation, but this test is
        //			  so short it gives the feeling that the player gets stuck.  We'll allow the entering animation
        //			  a window to enter the animation bit before allowing the test to false.
        if (Time.time < _startTime + 0.75f)
        {
            return true;
        }

        var player = PlayerController.Instance;
        if (player == null)
        {
            return false;
        }

        var visual = player.VisualController;
        if (visual == null)
        {
            return false;
        }

        var animator = visual.Animator;
        if (animator == null)
        {
            return false;
        }

        return animator.GetCurrentAnimatorStateInfo(0).IsTag("Transitioning");
    }

    /// <summary>
    /// Returns false without doing anything if the trigger name is empty or the player, visual or
    /// animator is missing. The return value is ignored by both callers.
    /// </summary>
    private bool TryAnimationTrigger(string animTrigger)
    {
        if (string.IsNullOrEmpty(animTrigger))
        {
            return false;
        }

        var player = PlayerController.Instance;
        if (player == null)
        {
            return false;
        }

        var visual = player.VisualController;
        if (visual == null)
        {
            return false;
        }

        var animator = visual.Animator;
        if (animator == null)
        {
            return false;
        }

        animator.SetTrigger(animTrigger);
        return true;
    }

    /// <summary>
    /// The coroutine form of TryAnimationTrigger. Instead of giving up, it waits one frame at a
    /// time for each missing link in the chain. DoExit uses it, so the exit trigger still lands if
    /// the player's visual or animator only appears on a later frame.
    /// </summary>
    private IEnumerator TryAnimationTriggerRoutine(string animTrigger)
    {
        if (string.IsNullOrEmpty(animTrigger))
        {
            yield break;
        }

        var player = PlayerController.Instance;
        while (player == null)
        {
            player = PlayerController.Instance;
            yield return null;
        }

        var visual = player.VisualController;
        while (visual == null)
        {
            visual = player.VisualController;
            yield return null;
        }

        var animator = visual.Animator;
        while (animator == null)
        {
            animator = visual.Animator;
            yield return null;
        }

        animator.SetTrigger(animTrigger);
        yield break;
    }

    /// <summary>
    /// closeSquareDistance is squared: the default 0.1 means about 0.316 units. A match against
    /// either this transform or PositionOverride counts.
    /// </summary>
    private bool PointIsCloseToTransformOrHangPosition(Vector3 point, float closeSquareDistance = 0.1f)
    {
        // NOTE: Checks the transform's current position, plus it's hang position if set.
        if ((point - transform.position).sqrMagnitude < closeSquareDistance)
        {
            return true;
        }

        if (PositionOverride != null)
        {
            return (point - PositionOverride.position).sqrMagnitude < closeSquareDistance;
        }

        return false;
    }

    /// <summary>
    /// Only jump-triggered holes react. Others let the jump proceed untouched.
    /// </summary>
    private void OnPlayerJump(PlayerControllerAttemptingJumpEvent e)
    {
        if (!OnlyTriggersOnJump)
        {
            return;
        }

        OnEntryAttempted(e);
    }

    /// <summary>
    /// Passes isWithinBurrowContext, so a burrow enters regardless of distance.
    /// </summary>
    private void OnBurrow(PlayerControllerAttemptingBurrowEvent e)
    {
        if (!_onlyTriggersOnBurrow)
        {
            return;
        }

        OnEntryAttempted(e, true);
    }

    /// <summary>
    /// Handles both the jump and burrow routes. In time trial mode, a hole carrying a TimeTrialFlag
    /// only reacts when it is the current flag or no flag is current. A successful entry cancels
    /// the event.
    /// </summary>
    private void OnEntryAttempted(PlayerControllerEvent e, bool isWithinBurrowContext = false)
    {
        if (Game.ActiveMode is TimeTrialModeController)
        {
            var flag = GetComponent<TimeTrialFlag>();
            if (flag != null)
            {
                if (TimeTrialFlag.Current != null)
                {
                    if (TimeTrialFlag.Current.transform != transform)
                    {
                        return;
                    }
                }
            }
        }

        // The radius check is strict here: a player at exactly the radius does not enter.
        // IsPlayerNear counts that case as near.
        if ((e.Controller.transform.position - Position).sqrMagnitude <
            MaximumTriggerRadius * MaximumTriggerRadius || isWithinBurrowContext)
        {
            DoEnter();
            e.Cancel();
        }
    }

    private bool HasDestination()
    {
        return !string.IsNullOrEmpty(TargetLevel) || TargetTransform != null;
    }

    /// <summary>
    /// Runs as a coroutine. Handlers are registered before the loop that waits for
    /// PlayerController. The arrival and closed-state checks below run only once a player exists.
    /// </summary>
    private IEnumerator Start()
    {
        _started = true;
        _startTime = Time.time;
        if (IsPlayerNear())
        {
            _wasPlayerNear = true;
        }

        // An enterable hole with neither a target level nor a target transform is switched off and
        // reported.
        if (CanBeEntered && !HasDestination())
        {
            CanBeEntered = false;
            DebugMelbetix.LogErrorFormat("Foxhole [{0}] does not have an destination set, but is marked as can be entered.", gameObject.name);
        }

        if (!TransitionsToFalling)
        {
            if (ClosedObject != null)
            {
                ClosedObject.SetActive(!CanBeEntered);
            }

            if (OpenObject != null)
            {
                OpenObject.SetActive(CanBeEntered);
            }
        }

        Events.RegisterEventHandler<PlayerControllerAttemptingJumpEvent>(OnPlayerJump);
        Events.RegisterEventHandler<PlayerControllerAttemptingBurrowEvent>(OnBurrow);

        while (PlayerController.Instance == null)
        {
            yield return null;
        }

        Vector3 exitPosition;
        // When the checkpoint's exit position lies on this hole, the player has just arrived
        // through it: ground is re-traced, control taken and the exit sequence played. Otherwise a
        // closed, non-falling hole hides itself. DoExit later reactivates it.
        if (CheckpointManager.TryGetExitPosition(out exitPosition) && PointIsCloseToTransformOrHangPosition(exitPosition, 0.1f))
        {
            ResetGroundPosition();
            TakeControl();
            DoExit();
        }
        else if (!CanBeEntered && !TransitionsToFalling)
        {
            gameObject.SetActive(false);
        }

        // Restores the closed state that DoEnter recorded through SetResetInfo, so a hole that
        // closed on entry stays closed after a checkpoint reload. The reset info is only read when
        // CloseUponEntering is set.
        if (CloseUponEntering)
        {
            var resetInfo = this.EnsureComponent<Resettable>();
            if (resetInfo != null)
            {
                bool isClosed = false;
                CheckpointManager.TryGetResetInfo(resetInfo, out isClosed);
                if (isClosed)
                {
                    CanBeEntered = false;

                    if (ClosedObject != null)
                    {
                        ClosedObject.SetActive(!CanBeEntered);

                        if (ClosedAnimator != null)
                        {
                            ClosedAnimator.SetTrigger("Action");
                        }
                    }

                    if (OpenObject != null)
                    {
                        OpenObject.SetActive(CanBeEntered);
                    }

                    if (ToDisableIfClosed != null)
                    {
                        for (int i = 0; i < ToDisableIfClosed.Length; ++i)
                        {
                            var obj = ToDisableIfClosed[i];
                            if (obj == null)
                            {
                                continue;
                            }

                            obj.SetActive(false);
                        }
                    }

                    var interactor = GetComponent<ContextInteractor>();
                    if (interactor != null)
                    {
                        interactor.enabled = false;
                        interactor.DisableButton();
                    }
                }
            }
        }
    }

    /// <summary>
    /// Starts the entry sequence. _wasPlayerNear is set before the guards, so even a refused call
    /// blocks CheckForEnter until the player walks away. The call does nothing while any action is
    /// active or control is already held. UpdateEnter does the per-frame work afterwards.
    /// </summary>
    public void DoEnter()
    {
        _wasPlayerNear = true;
        if (CurrentAction != FoxHoleAction.None ||
            IsControllingPlayer==true)
        {
            return;
        }

        var player = PlayerController.Instance;
        if (player == null)
        {
            return;
        }

        var achievementHandler = TypeRegistry.Resolve<IAchievementHandler>();
        achievementHandler.UnlockAchievement(Career.Foxhole.ToString());

        _jumpOffset.Set(0f, 0f, 0f);

        if (Animator != null &&
            !string.IsNullOrEmpty(SelfEnterAnimation))
        {
            Animator.SetTrigger(SelfEnterAnimation);
        }

        // Prepares the player before taking control: crouching stops, this hole adds a lock on
        // DrawBehindDisabler, and anything held is dropped.
        player.StopCrouching();
        player.VisualController.DrawBehindDisabler.AddLock(this);

        if (player.PickupController != null)
        {
            player.PickupController.DropAndDelayNextPickupTime();
        }

        CurrentAction = FoxHoleAction.Enter;
        TakeControl();

        TryAnimationTrigger(EnterPlayerAnimation);

        // The lerp start and the facing are captured here. Direction is flattened to the
        // horizontal plane, so the player turns toward the hole without tilting.
        _startPosition = PlayerController.Instance.transform.position;
        _startTime = Time.time;

        var direction = Position - _startPosition;
        direction.y = 0f;
        _targetRotation = Quaternion.LookRotation(direction);

        EffectUtil.PlayEffectAt(this, EnterEffect, player.transform.position);

        if (!string.IsNullOrEmpty(TargetLevel))
        {
            EffectUtil.PlayEffect(this, SceneEnterEffect);
        }
        else if (TargetTransform != null)
        {
            EffectUtil.PlayEffect(this, TransportEnterEffect);
        }

        if (Game.ActiveMode is TimeTrialModeController)
        {
            var flag = GetComponent<TimeTrialFlag>();
            if (flag != null)
            {
                flag.TriggerCollect();
            }
        }

        // Marks the hole closed in the checkpoint reset info. Start reads this on the next load.
        if (CloseUponEntering)
        {
            CanBeEntered = false;
            var reset = this.EnsureComponent<Resettable>();
            if (reset != null)
            {
                CheckpointManager.SetResetInfo(reset, true);
            }
        }
    }

    /// <summary>
    /// Runs after the fade-out delay scheduled by OnEnterFinished. It returns to None and releases
    /// control before warping. When the target is another FoxHole, that hole's DoExit plays the
    /// arrival; this only works if the target is idle. Otherwise only the enter-finish trigger
    /// fires.
    /// </summary>
    private void DoWarp()
    {  
        var player = PlayerController.Instance;
        CurrentAction = FoxHoleAction.None;
        ReleaseControl();
        player.MovementEnabled = true;
        player.Input.InputEnabled = true;
        PlayerController.Instance.Warp(TargetTransform.position, _shouldWarpCamera);

        var dest = TargetTransform.GetComponent<FoxHole>();
        if (dest != null)
        {
            dest.DoExit();
            EffectUtil.PlayEffect(dest, dest.TransportExitEffect);
        }
        else
        {
            TryAnimationTrigger(EnterFinishAnimation);
        }

        // The camera settings are swapped only outside VR camera mode. The camera then snaps to
        // its track and fades back in.
        if (_shouldWarpCamera)
        {
            if (_destinationFlatScreenCameraSettings != null && !GameConfiguration.InVrCameraMode())
            {
                CameraManager.Instance.GetFlatScreenCamera().ChangeFlatScreenCameraSettings(_destinationFlatScreenCameraSettings);
            }
            
            CameraMotor.WarpToTrack();
            CameraMotor.Instance.FadeIn(FadeInDuration, 0f);
        }
    }

    /// <summary>
    /// Does nothing unless OverrideGroundPosition. It casts straight down from Position. On a hit,
    /// it makes that point the player's last ground contact and warps the camera. On a miss, it
    /// keeps the player's position as the trace point.
    /// </summary>
    public void ResetGroundPosition()
    {
        if (!OverrideGroundPosition)
        {
            return;
        }

        var player = PlayerController.Instance;
        if (player == null)
        {
            return;
        }
        
        RaycastHit hit;
        if (Physics.Raycast(Position, Vector3.down, out hit))
        {
            _groundTracePosition = hit.point;
            player.OverrideLastGroundContactPosition(hit.point);
            if (_shouldWarpCamera)
            {
                CameraMotor.Instance.Warp();
            }
        }
        else
        {
            _groundTracePosition = player.transform.position;
        }
    }

    /// <summary>
    /// Returns the foxhole respawn event only when the last load was a lost life and this hole
    /// drops the player. Otherwise it returns an empty string.
    /// </summary>
    private string GetRespawnEvent()
    {
        var isExit = GameHook.Instance.LastLoadType == GameHook.LoadType.LifeLost;
        if (isExit && TransitionsToFalling)
        {
            return "Lucky_Respawn_Foxhole";
        }

        return string.Empty;
    }

    /// <summary>
    /// Starts the arrival sequence and plays it closed: the open object is hidden, the closed one
    /// shown and its animator reset. The object is reactivated because Start deactivates closed
    /// holes, and a warp destination may be one of them.
    /// </summary>
    public void DoExit()
    {
        if (CurrentAction != FoxHoleAction.None)
        {
            return;
        }

        PlayerController.OverrideRespawnEvent = GetRespawnEvent();
        _wasPlayerNear = true;
        
        if (OpenObject != null)
        {
            OpenObject.SetActive(false);
        }

        if (ClosedObject != null)
        {
            ClosedObject.SetActive(true);
        }

        if (ClosedAnimator != null)
        {
            ClosedAnimator.SetTrigger("Reset");
        }

        if (!gameObject.activeSelf)
        {
            gameObject.SetActive(true);
        }

        if (Animator != null &&
            !string.IsNullOrEmpty(SelfExitAnimation))
        {
            Animator.SetTrigger(SelfExitAnimation);
        }

        CurrentAction = FoxHoleAction.Exit;
        ResetGroundPosition();
        TakeControl();

        StartCoroutine(TryAnimationTriggerRoutine(ExitPlayerAnimation));

        _startPosition = PlayerController.Instance.transform.position;
        _startTime = Time.time;
        _hasTriggeredExitEffects = false;

        EffectUtil.PlayEffect(this, ExitStartEffect);
        EffectUtil.PlayEffect(this, SceneEnterInsideEffect);
        
        // The player is placed on Position immediately. UpdateExit then holds them there each
        // frame.
        PlayerController.Instance.Warp(Position, _shouldWarpCamera);
    }

    /// <summary>
    /// Called once by UpdateEnter when the transition ends. For a scene target, it stores this hole
    /// as the exit position and checkpoint before loading. Holes with a DoorInfo always load with
    /// LoadType.Start. Other holes use HubTransition when the target is a hub scene.
    /// </summary>
    private void OnEnterFinished()
    {
        CurrentAction = FoxHoleAction.None;
        if (!string.IsNullOrEmpty(TargetLevel))
        {
            CheckpointManager.SetExitPosition(Position);
            CheckpointManager.MarkCheckpoint(Position, true);
            PlayerController.OverrideRespawnEvent = GetRespawnEvent();

            if (OnlyTriggersOnJump)
            {
                GameConfiguration.Instance.SendLevelEnd("FoxHole Exit");
            }
            else
            {
                GameConfiguration.Instance.SendLevelEnd("FoxHole Enter");
            }
            
            var doorCandidate = GetComponent<DoorInfo>();
            if (doorCandidate!=null)
            {
                if(HubDoorsManager.Instance!=null)
                    HubDoorsManager.Instance.SetLastDoor(gameObject);
                GameHook.Instance.LoadScene(TargetLevel, GameHook.LoadType.Start);
            }
            else
                GameHook.Instance.LoadScene(TargetLevel, GameConfiguration.IsHubScene(TargetLevel) ? GameHook.LoadType.HubTransition : GameHook.LoadType.Start);
            
            CheckpointManager.ExitOverride = TargetAnchorID;
        }
        else if (TargetTransform != null)
        {
            HelperFunctions.DelayAction(this, DoWarp, FadeOutDuration + 0.1f);
            if (_shouldWarpCamera)
            {
                CameraMotor.Instance.FadeOut(FadeOutDuration, 0f);
            }
            
            var player = PlayerController.Instance;
            if (player != null)
            {
                player.RemovePositionLock(this);
            }
        }
        if (Animator != null &&
            !string.IsNullOrEmpty(SelfEnterResetAnimation))
        {
            Animator.SetTrigger(SelfEnterResetAnimation);
        }
    }

    /// <summary>
    /// Uses a non-strict radius test: with a radius of 2, a player exactly 2 units away counts as
    /// near.
    /// </summary>
    private bool IsPlayerNear()
    {
        var player = PlayerController.Instance;
        if (player == null)
        {
            return false;
        }

        if ((player.transform.position - Position).sqrMagnitude > MaximumTriggerRadius * MaximumTriggerRadius)
        {
            return false;
        }

        return true;
    }

    /// <summary>
    /// Entry by touch. Guards are checked in this order: closed holes, jump-only or burrow-only
    /// holes, a player who has not yet left the radius, the first 0.2 s after Start, and time trial
    /// flags that are not the current one.
    /// </summary>
    private void CheckForEnter()
    {
        if (!CanBeEntered)
        {
            return;
        }

        if (OnlyTriggersOnJump || _onlyTriggersOnBurrow)
        {
            return;
        }

        if (_wasPlayerNear)
        {
            return;
        }

        if (_started && Time.time < _startTime + MinimumLifeDurationBeforePlayerCanEnter)
        {
            return;
        }

        if (Game.ActiveMode is TimeTrialModeController)
        {
            var flag = GetComponent<TimeTrialFlag>();
            if (flag != null)
            {
                if (TimeTrialFlag.Current != null)
                {
                    if (TimeTrialFlag.Current.transform != transform)
                    {
                        return;
                    }
                }
            }
        }

        if (IsPlayerNear())
        {
            DoEnter();
        }
    }

    /// <summary>
    /// Both the enter and stay callbacks route here. A player who stays in contact therefore enters
    /// as soon as the guards in CheckForEnter allow it.
    /// </summary>
    private void HandleCollision(Collision collision)
    {
        Collider collider = collision.collider;
        if (collider.CompareTag("Player"))
        {
            CheckForEnter();
        }
    }

    private void OnCollisionEnter(Collision collision)
    {
        HandleCollision(collision);
    }

    private void OnCollisionStay(Collision collision)
    {
        HandleCollision(collision);
    }

    /// <summary>
    /// Each frame while the transition holds, input and movement stay off. The player is lerped
    /// from _startPosition to Position, turned to _targetRotation, and has velocity cleared. Once
    /// the transition ends, OnEnterFinished runs.
    /// </summary>
    private void UpdateEnter()
    {
        var player = PlayerController.Instance;

        if (CheckIfPlayerIsTransitioning())
        {
            player.MovementEnabled = false;
            player.Input.InputEnabled = false;

            // NOTE: When entering the foxhole, sets position lock on to pick action type.
            player.AddPositionLock(this);

            // Vector3.Lerp clamps progress. With a duration of 1 and 0.5 s elapsed, the player is
            // halfway. After 1 s they stay on Position plus any jump offset.
            var progress = EnterMoveDuration > 0f ? (Time.time - _startTime) / EnterMoveDuration : 1f;

            if (OnlyTriggersOnJump)
            {
                _jumpOffset += JumpVelocity * Time.deltaTime;
            }

            player.transform.position = Vector3.Lerp(_startPosition, Position, progress) + _jumpOffset;

            player.transform.rotation = _targetRotation;
            player.ClearVelocity();
        }
        else 
        {
            OnEnterFinished();
        }
    }

    /// <summary>
    /// Each frame while the transition holds, the player is pinned to Position and this hole's
    /// rotation. When the transition ends, control and input are returned and the hole decides
    /// whether to stay open or be destroyed.
    /// </summary>
    private void UpdateExit()
    {
        var player = PlayerController.Instance;

        if (!_hasTriggeredExitEffects &&
            Time.time > _startTime + ExitEffectDelay)
        {
            _hasTriggeredExitEffects = true;
            if (ClosedAnimator != null)
            {
                ClosedAnimator.SetTrigger("Close");
            }

            EffectUtil.PlayEffectAt(this, CloseEffect, Position);
        }

        if (CheckIfPlayerIsTransitioning())
        {
            player.MovementEnabled = false;
            player.Input.InputEnabled = false;
            player.transform.position = Position;
            player.transform.rotation = transform.rotation;
            player.VisualController.SetLookForward(player.transform.forward);
            player.ClearVelocity();

            // Holes that drop the player force the default state with no jump type every frame of
            // the exit.
            if (TransitionsToFalling)
            {
                player.ForceStateAndJumpType(PlayerControllerState.Default, PlayerJumpType.None);
            }
        }
        else
        {
            if (Game.ActiveMode is TimeTrialModeController)
            {
                var flag = GetComponent<TimeTrialFlag>();
                if (flag != null)
                {
                    flag.TriggerCollect();
                }
            }

            CurrentAction = FoxHoleAction.None;
            ReleaseControl();
            player.MovementEnabled = true;
            player.Input.InputEnabled = true;

            if (TransitionsToFalling)
            {
                var visual = player.VisualController;
                if (visual != null)
                {
                    visual.NextLandEffect = ExitLandEffect;
                }
            }

            // Without _reentryAllowed, CanBeEntered becomes false. So a non-falling hole is
            // destroyed after its exit unless re-entry is allowed or DestroyOnExit is set.
            if (!_reentryAllowed)
            {
                CanBeEntered = false;
            }

            if (DestroyOnExit ||
                (!TransitionsToFalling && !CanBeEntered))
            {
                StartCoroutine(DoDestroySequence());
            }
        }
    }

    /// <summary>
    /// Holds Destroying through the wait, which keeps DoEnter and DoExit out. It plays
    /// DestroyEffect at this object's position if one is named, then destroys the GameObject.
    /// </summary>
    private IEnumerator DoDestroySequence()
    {
        CurrentAction = FoxHoleAction.Destroying;
        if (TimeBeforeDestruction > 0f)
        {
            yield return new WaitForSeconds(TimeBeforeDestruction);
        }

        if (!string.IsNullOrEmpty(DestroyEffect))
        {
            Effect.Play(DestroyEffect, null, this.transform.position);
        }

        CurrentAction = FoxHoleAction.None;
        Destroy(gameObject);
    }

    /// <summary>
    /// While idle, it only clears _wasPlayerNear once the player leaves the radius. Otherwise it
    /// runs the active sequence, but only while this override holds control.
    /// </summary>
    private void Update()
    {
        if (CurrentAction == FoxHoleAction.None)
        {
            if (_wasPlayerNear && !IsPlayerNear())
            {
                _wasPlayerNear = false;
            }
            return;
        }

        if (!IsControllingPlayer)
        {
            return;
        }
        
        if (CurrentAction == FoxHoleAction.Enter)
        {
            UpdateEnter();
        }
        else if (CurrentAction == FoxHoleAction.Exit)
        {
            UpdateExit();
        }
    }

    /// <summary>
    /// Draws a cyan line to the destination in the editor. It uses the destination hole's Position,
    /// so a PositionOverride there is respected.
    /// </summary>
    private void OnDrawGizmos()
    {
        if (TargetTransform != null)
        {
            Gizmos.color = Color.cyan;
            var other = TargetTransform.GetComponent<FoxHole>();
            Vector3 targetPosition;
            if (other != null)
            {
                targetPosition = other.Position;
            }
            else
            {
                targetPosition = TargetTransform.position;
            }
            
            Gizmos.DrawLine(Position, targetPosition);
        }
    }
}
