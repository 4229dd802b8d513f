/*
 * Drives the character's head look and its turn toward the camera from animator state tags, nearby
 * points of interest and the camera position. Each Update first decides from the animator whether
 * looking is allowed, then picks a look target, which is a forced target, the camera anchor or the
 * nearest point of interest found by a throttled search, and stores it in the inherited
 * LookTarget. Target changes go through OnBeginLookingAtThing and OnEndLookingAtThing, which keep
 * the five look animator bools in step. After that, the same frame handles the idle camera
 * interact and the damped LookHorz, LookVert and LookAt animator parameters.
 */
using UnityEngine;
using Melbetix.SuperLucky.Gameplay.Player;
using Melbetix.SuperLucky.Camera;

public class PlayerHeadLookController : LookAtTarget
{
    private enum HeadLookType
    {
        None,
        HeadLook,
        AimLook
    }

    public Transform ForcedLookTarget;
    public Transform HeadTransformForward;
    public string LookingAtShinyAnimBool;
    public string LookingAtEnemyAnimBool;
    public string LookingAtCameraAnimBool;
    public string LookingAtNPCAnimBool;
    public string LookingAtBossAnimBool;
    public float MaxSpeedToHeadLook = 2.0f;
    public float MaximumCameraLookAngle = 30.0f;
    public float HeadLookReleaseDuration = .35f;
    public float HeadLookAttractDamping = .1f;
    public float HeadLookReleaseDamping = .25f;
    public float TargetCheckInterval = .5f;
    public float LookAtCameraRotationSpeed = 35;
    /// <summary>
    /// Only this class can read the flag; others can only set it. Start turns it on, and while it
    /// is off the camera interact turn and trigger never run.
    /// </summary>
    public bool InteractWithCamera
    {
        private get;
        set;
    }
    public float InteractDelay = 6f;
    public float InteractProximity = 4.0f;
    public int AnimLayers = 3;
    /// <summary>
    /// Static, so one setting covers every instance: it blocks camera points of interest, the
    /// face-the-camera fallback and the interact turn.
    /// </summary>
    public static bool DisableMainCameraInteract;

    private PlayerController _player;
    private PlayerVisualController _playerVisualController;
    private bool _targetIsCamera;
    /// <summary>
    /// Time of the last Interact trigger; the next one waits InteractDelay seconds after it.
    /// </summary>
    private float _lastInteract;
    /// <summary>
    /// Earliest Time.time at which the point-of-interest search may run again.
    /// </summary>
    private float _nextCheck;
    /// <summary>
    /// Seconds left before the look parameters snap to zero after aiming ends.
    /// </summary>
    private float _headLookRelease;
    private PointOfInterestType _lastPointOfInterest;
    private HeadLookType _lastLookType;
    private HeadLookType _currentLookType;

    /// <summary>
    /// Stores the type even without a visual controller, then sets exactly one of the five look
    /// bools and clears the rest. Camera and UICamera both raise the camera bool. Default, or any
    /// type not listed, leaves the bools unchanged.
    /// </summary>
    private void OnBeginLookingAtThing(PointOfInterestType type)
    {
        _lastPointOfInterest = type;
        if (_playerVisualController == null)
        {
            return;
        }
        switch (_lastPointOfInterest)
        {
            case PointOfInterestType.Shiny:
                _playerVisualController.SetAnimBool(LookingAtShinyAnimBool, true);
                _playerVisualController.SetAnimBool(LookingAtEnemyAnimBool, false);
                _playerVisualController.SetAnimBool(LookingAtCameraAnimBool, false);
                _playerVisualController.SetAnimBool(LookingAtNPCAnimBool, false);
                _playerVisualController.SetAnimBool(LookingAtBossAnimBool, false);
                break;
            case PointOfInterestType.Enemy:
                _playerVisualController.SetAnimBool(LookingAtShinyAnimBool, false);
                _playerVisualController.SetAnimBool(LookingAtEnemyAnimBool, true);
                _playerVisualController.SetAnimBool(LookingAtCameraAnimBool, false);
                _playerVisualController.SetAnimBool(LookingAtNPCAnimBool, false);
                _playerVisualController.SetAnimBool(LookingAtBossAnimBool, false);
                break;
            case PointOfInterestType.Camera:
                _playerVisualController.SetAnimBool(LookingAtShinyAnimBool, false);
                _playerVisualController.SetAnimBool(LookingAtEnemyAnimBool, false);
                _playerVisualController.SetAnimBool(LookingAtCameraAnimBool, true);
                _playerVisualController.SetAnimBool(LookingAtNPCAnimBool, false);
                _playerVisualController.SetAnimBool(LookingAtBossAnimBool, false);
                break;
            case PointOfInterestType.UICamera:
                _playerVisualController.SetAnimBool(LookingAtShinyAnimBool, false);
                _playerVisualController.SetAnimBool(LookingAtEnemyAnimBool, false);
                _playerVisualController.SetAnimBool(LookingAtCameraAnimBool, true);
                _playerVisualController.SetAnimBool(LookingAtNPCAnimBool, false);
                _playerVisualController.SetAnimBool(LookingAtBossAnimBool, false);
                break;
            case PointOfInterestType.NPC:
                _playerVisualController.SetAnimBool(LookingAtShinyAnimBool, false);
                _playerVisualController.SetAnimBool(LookingAtEnemyAnimBool, false);
                _playerVisualController.SetAnimBool(LookingAtCameraAnimBool, false);
                _playerVisualController.SetAnimBool(LookingAtNPCAnimBool, true);
                _playerVisualController.SetAnimBool(LookingAtBossAnimBool, false);
                break;
            case PointOfInterestType.Boss:
                _playerVisualController.SetAnimBool(LookingAtShinyAnimBool, false);
                _playerVisualController.SetAnimBool(LookingAtEnemyAnimBool, false);
                _playerVisualController.SetAnimBool(LookingAtCameraAnimBool, false);
                _playerVisualController.SetAnimBool(LookingAtNPCAnimBool, false);
                _playerVisualController.SetAnimBool(LookingAtBossAnimBool, true);
                break;
        }
    }

    /// <summary>
    /// Resets the type to Default and clears all five bools, so the animator never keeps a stale
    /// look pose after the target is lost.
    /// </summary>
    private void OnEndLookingAtThing()
    {
        _lastPointOfInterest = PointOfInterestType.Default;

        if (_playerVisualController == null)
        {
            return;
        }
        _playerVisualController.SetAnimBool(LookingAtShinyAnimBool, false);
        _playerVisualController.SetAnimBool(LookingAtEnemyAnimBool, false);
        _playerVisualController.SetAnimBool(LookingAtCameraAnimBool, false);
        _playerVisualController.SetAnimBool(LookingAtNPCAnimBool, false);
        _playerVisualController.SetAnimBool(LookingAtBossAnimBool, false);
    }
    /// <summary>
    /// Caches the player and visual controllers that Update null-checks, and turns camera
    /// interaction on before the base setup runs.
    /// </summary>
    protected void Start ()
    {
        _player = GetComponent<PlayerController>();
        _playerVisualController = GetComponent<PlayerVisualController>();
        InteractWithCamera = true;
        base.Start();
    }
	
	// Update is called once per frame
	protected void Update ()
    {
        // Without an animator these defaults stay, so the character may look at anything and never
        // counts as aiming.
        bool isAttracted = true;
        bool isAiming = false;
        bool lookAtCameraIsOn = false;

        AllowLinkedTransforms = true;
        if (_animator != null)
        {
            // Only slow movement allows head look. With MaxSpeedToHeadLook 2 the limit is 4 on the
            // squared speed, so a velocity of (1.5, 0, 1.5), squared 4.5, turns it off.
            isAttracted = (_player != null ? _player.LocalVelocity : Vector3.zero).sqrMagnitude < MaxSpeedToHeadLook * MaxSpeedToHeadLook;
            if (isAttracted)
            {
                //disallowed in_that state?
                for (int i = 1; i < AnimLayers; ++i)
                {
                    // Layer 0 is checked separately below. With AnimLayers 3 only layers 1 and 2
                    // are tested here, and a NoHeadLook tag on either one vetoes looking.
                    if (_animator.GetCurrentAnimatorStateInfo(i).IsTag("NoHeadLook"))
                    {
                        isAttracted = false;
                        break;
                    }
                }

                //no look state?
                if (isAttracted)
                {
                    AnimatorStateInfo stateInfo = _animator.GetCurrentAnimatorStateInfo(0);
                    isAttracted = stateInfo.IsTag("HeadLook");
                    isAiming = stateInfo.IsTag("AimLook");
                    // LookAtCamera forces attraction even when the state has no HeadLook tag.
                    lookAtCameraIsOn = stateInfo.IsTag("LookAtCamera");
                    if (lookAtCameraIsOn)
                    {
                        isAttracted = true;
                    }
                    //transitioning into it?
                    if (isAiming || isAttracted)
                    {
                        stateInfo = _animator.GetNextAnimatorStateInfo(0);
                        // A nonzero hash means a transition is under way, so the destination
                        // state's tags replace those of the current state. lookAtCameraIsOn still
                        // comes from the current state.
                        if (stateInfo.fullPathHash != 0)
                        {
                            isAttracted = stateInfo.IsTag("HeadLook");
                            isAiming = stateInfo.IsTag("AimLook");
                        }
                    }
                    else if (stateInfo.IsTag("RigidLook"))
                    {
                        // RigidLook still allows a target but turns off the inherited
                        // linked-transform behaviour for this frame.
                        AllowLinkedTransforms = false;
                        isAttracted = true;
                    }
                }
            }
        }

        if (isAttracted || isAiming)
        {
            if (HeadTransformForward != null)
            {
                // A forced target takes priority unless the state asks to look at the camera, in
                // which case the camera's centre anchor replaces it.
                Transform lookTarget = ForcedLookTarget;
                if (lookAtCameraIsOn)
                {
                    lookTarget = CameraMotor.Instance.CenterAnchor;
                    _targetIsCamera = lookTarget != null;
                }

                if (lookTarget == null)
                {
                    //keep the current target
                    Transform lastTarget = LookTarget;

                    //check rarely for performance
                    if (Time.time > _nextCheck)
                    {
                        _nextCheck = Time.time + TargetCheckInterval;
                        // The search starts one unit in front of the head along the body's
                        // forward. If it finds nothing, lookTarget stays null and the current
                        // target is dropped.
                        PointOfInterest poi = PointOfInterest.CalculateNearest(HeadTransformForward.position + transform.forward, transform.forward, PointOfInterest.DefaultMaximumDistance, false, null, null);

                        if (poi != null)
                        {
                            if (!DisableMainCameraInteract || poi.Type != PointOfInterestType.Camera)
                            {
                                lookTarget = poi.transform;
                                // The bools and the look effect fire only when the target changes,
                                // so they run once per new target and not on every search.
                                if (lookTarget != LookTarget)
                                {
                                    if (LookTarget != null)
                                    {
                                        OnEndLookingAtThing();
                                    }

                                    OnBeginLookingAtThing(poi.Type);
                                    if (!string.IsNullOrEmpty(poi.PlayerLookEffect))
                                    {
                                        EffectUtil.PlayEffect(this, poi.PlayerLookEffect, false, false);
                                    }
                                }
                            }
                        }
                    }
                    else
                    {
                        lookTarget = lastTarget;
                    }

                    //CameraMotor.Instance.CenterAnchor == null happens very infrequently when a player resumes a game and for the first frame or two we are in a state with a camera following us.
                    //This also happens for headjacks on bosses first levels, as the camera isn't ready yet since the level begins asap.
                    if (!DisableMainCameraInteract && lookTarget == null && CameraMotor.Instance != null && Vector3.Dot(transform.forward, CameraMotor.Instance.transform.forward) < -0.25f)
                    {
                        lookTarget = CameraMotor.Instance.CenterAnchor;
                        if (lookTarget != LookTarget)
                        {
                            OnBeginLookingAtThing(PointOfInterestType.Camera);
                        }
                    }

                    if (lookTarget != lastTarget)
                    {
                        if (lookTarget != null)
                        {
                            // The target counts as the camera when it or one of its parents has a
                            // CameraMotor. This is checked only on a change, so the flag carries
                            // over between frames with the same target.
                            _targetIsCamera = lookTarget.FindComponentUpwards<CameraMotor>(false) != null;
                        }
                        else
                        {
                            _targetIsCamera = false;
                        }
                    }
                }
                else
                {
                    _targetIsCamera = false;
                }

                // Losing every target clears the look bools before LookTarget is set to null.
                if (lookTarget == null && LookTarget != null)
                {
                    OnEndLookingAtThing();
                }
                LookTarget = lookTarget;
            }
            else
            {
                // There is no head reference to aim from, so looking is cancelled.
                if (LookTarget != null)
                {
                    OnEndLookingAtThing();
                }
                LookTarget = null;
                _targetIsCamera = false;
            }
        }
        else
        {
            // Looking is not allowed in this state, so the target and camera flag are cleared.
            if (LookTarget != null)
            {
                OnEndLookingAtThing();
            }
            LookTarget = null;
            _targetIsCamera = false;
        }
        //check for interact
        
        bool canLook = isAttracted || isAiming;
        
        Vector3 cameraPos = CameraManager.Instance.transform.position;
        // Stick input above 0.1 squared, a magnitude of about 0.32, sets _lastInteract to
        // -InteractDelay. This makes the delay test read Time.time > 0, so the interact can start
        // as soon as input stops.
        if (_player != null && _player.Input.RawInput.sqrMagnitude > 0.1f)
        {
            _lastInteract = -InteractDelay;
        }
        else if (!DisableMainCameraInteract && InteractWithCamera && _animator != null && _player != null && canLook && Time.time > _lastInteract + InteractDelay &&
            (cameraPos - transform.position).sqrMagnitude < InteractProximity * InteractProximity)
        {
            if (CameraMotor.Instance != null)
            {
                // Each frame starts again from the body's current rotation and turns it around the
                // vertical only, at most LookAtCameraRotationSpeed degrees per second toward the
                // camera. At 35 and 60 fps that is about 0.58 degrees per frame.
                Quaternion lookForward = transform.rotation;
                Vector3 toCamera = CameraMotor.Instance.transform.position - transform.position;
                toCamera.y = 0f;
                toCamera.Normalize();
                Quaternion targetForward = Quaternion.LookRotation(toCamera);

                lookForward = Quaternion.RotateTowards(lookForward, targetForward, LookAtCameraRotationSpeed * Time.deltaTime);
                _playerVisualController.SetLookForward(lookForward * Vector3.forward);

                //play if facing camera
                if (LookTarget != null && _targetIsCamera && Quaternion.Angle(lookForward, targetForward) < 1.0f)
                {
                    _lastInteract = Time.time;
                    _animator.SetTrigger("Interact");
                }
            }
        }


        //lerping
        if (isAiming && LookTarget != null)
        {
            // Aiming keeps the release timer full, so the countdown below begins only after aiming
            // stops.
            _headLookRelease = HeadLookReleaseDuration;
            _animator.SetBool("LookAt", true);

            //reduce.. scale.. rotate
            Vector3 toTarget = HeadTransformForward.InverseTransformPoint(LookTarget.position);
            toTarget.Normalize();
            toTarget *= 2f;

            _animator.SetFloat("LookHorz", toTarget.x, HeadLookAttractDamping, Time.deltaTime);
            _animator.SetFloat("LookVert", toTarget.y, HeadLookAttractDamping, Time.deltaTime);
        }
        else if (_animator != null)
        {
            // For HeadLookReleaseDuration seconds, 0.35 by default, the parameters ease to zero
            // with the release damping. When the timer reaches zero, LookAt turns off and the
            // values snap to zero.
            _headLookRelease = Mathf.MoveTowards(_headLookRelease, 0, Time.deltaTime);
            if (_headLookRelease == 0)
            {
                _animator.SetBool("LookAt", false);
                _animator.SetFloat("LookHorz", 0f);
                _animator.SetFloat("LookVert", 0f);
            }
            else
            {
                _animator.SetFloat("LookHorz", 0, HeadLookReleaseDamping, Time.deltaTime);
                _animator.SetFloat("LookVert", 0, HeadLookReleaseDamping, Time.deltaTime);
            }
        }
    }
}
