/*
 * Catches a player's rolling ball, either on trigger entry or on a bounce interaction event. It
 * locks the ball, parents it here, and pins it each frame to this object or to an override
 * transform. Jump or action input releases the ball, and so does an optional shared trigger. On
 * release the ball is unparented, unlocked and bounced, using either the event that caused the
 * grab or a new horizontal bounce away from this object. An optional shared trigger is sent on
 * each grab.
 */
using UnityEngine;
using Melbetix.SuperLucky.Gameplay.Player;
using Melbetix.SuperLucky.Interactions;
using Melbetix.Unity.Events;

public class GhostGrab : Element
{
    #region PUBLIC FIELDS & PROPERTIES

    #region [Serializable] fields

    /// <summary>
    /// When true, Update pins the player to _grabOverridePosition instead of this object.
    /// </summary>
    [SerializeField] [Tooltip("If false, player placed at this gameobject's position")]
    private bool _grabPositionOverride = false;
    [SerializeField] private Transform _grabOverridePosition = null;

    #endregion //[Serializable] fields


    #endregion //PUBLIC FIELDS & PROPERTIES

    #region PRIVATE FIELDS & PROPERTIES

    //Specific to this platform effect. The player being grabbed.
    private PlayerRollingMotor _grabbedPlayer = null;

    #endregion //PRIVATE FIELDS & PROPERTIES


    #region PRIVATE METHODS

    [SerializeField] private string _triggerToSendOnGrab = null;
    [SerializeField] private string _triggerToForceRelease = null;

    /// <summary>
    /// Set by every bounce event and cleared on release, so a bounce-started grab releases with
    /// that same bounce.
    /// </summary>
    private BounceInteractionEvent _cachedBounceEvent = null;

    /// <summary>
    /// Used for the bounce created on release, and only when there is no cached event.
    /// </summary>
    [SerializeField]
    private float _forceMagnitude = 12f;
    [SerializeField]
    private float _strongForceMagnitude = 24f;


    [SerializeField]
    [Tooltip("Grabs on entry to trigger on this GO. As opposed to collision with PlatformBounce GO.")]
    private bool _grabOnTrigger = true; 

    void Start()
    {
        Events.RegisterEventHandler<BounceInteractionEvent>((BounceInteractionEvent e) => OnBounceInteractionEvent(e));

        if (!string.IsNullOrEmpty(_triggerToForceRelease))
        {
            SharedTrigger.Listen(this, Release, _triggerToForceRelease, -1f);
        }
    }

    void OnBounceInteractionEvent(BounceInteractionEvent e)
    {
        _cachedBounceEvent = e;
        Grab(e.SourceObject);
    }

    public void Grab(GameObject other)
    {
        if (_grabbedPlayer != null) { return; }

        // Objects without a PlayerRollingMotor are not grabbed.
        PlayerRollingMotor playerRollingMotor = other.GetComponent<PlayerRollingMotor>();
        if (playerRollingMotor != null)
        {
            playerRollingMotor.LockBall(true);
            // Parenting makes the ball follow this object, and Update also snaps its position
            // every frame.
            other.transform.parent = transform;
            _grabbedPlayer = playerRollingMotor;

            if (!string.IsNullOrEmpty(_triggerToSendOnGrab))
            {
                SharedTrigger.Send(this, _triggerToSendOnGrab, gameObject, ClockworkTriggerType.Manual);
            }
        }
    }

    private void Update()
    {
        if (_grabbedPlayer != null)
        {
            _grabbedPlayer.transform.position = _grabPositionOverride ? _grabOverridePosition.position : transform.position;

            if (PlayerController.Instance.Input.JumpDown || PlayerController.Instance.Input.ActionButtonDown)
            {
                Release();
            }
        }
    }

    private void Release()
    {
        if (_grabbedPlayer == null) { return; }

        _grabbedPlayer.transform.parent = null;
        _grabbedPlayer.LockBall(false);
        // The direction is flattened to the horizontal plane; with the player offset by (3, 5, 4),
        // dir becomes (0.6, 0, 0.8). If the player sits exactly at this position, dir is zero and
        // Normalize keeps it zero.
        Vector3 dir = _grabbedPlayer.transform.position - transform.position;
        dir.y = 0;
        dir.Normalize();

        var bounceInteraction = _cachedBounceEvent ?? new BounceInteractionEvent(this, dir, _forceMagnitude, _strongForceMagnitude, false, PlayerJumpType.PlatformBounce, 0f);

        _grabbedPlayer.OnBounceInteraction(bounceInteraction);
        // Both fields are cleared so the next grab starts without a stale bounce.
        _grabbedPlayer = null;
        _cachedBounceEvent = null;
    }

    private void OnTriggerEnter(Collider other)
    {
        // When false, grabs happen only through bounce events or direct Grab calls.
        if (_grabOnTrigger)
        {
            Grab(other.gameObject);
        }
    }

    private void OnDrawGizmos()
    {
        VisualLinkManager.DrawOutputTrigger(_triggerToSendOnGrab, this);
        VisualLinkManager.DrawInputTrigger(_triggerToForceRelease, this);
    }

    #endregion //PRIVATE
}
