/*
 * Models a carried bomb that is thrown along a predicted arc under its own reduced gravity. While
 * a player holds it, LateUpdate aims it each frame: the camera's view direction is reshaped, then
 * ray-cast to find a target. A launch angle and speed are then solved to reach that target, which
 * sets _forward and _calculatedSpeed, and arc segment objects are laid out along the resulting
 * path. A PickupController.ThrownEvent makes OnThrow launch the Rigidbody with that last computed
 * velocity. When _explode is set, the bomb then spins in flight and explodes on a later collision
 * or after _selfDestructDuration. Held state is not set from outside: it is inferred from whether
 * the bomb's parent leads to a PlayerController.
 */
using System.Collections.Generic;
using Melbetix.SuperLucky.Camera;
using Melbetix.SuperLucky.Effects;
using Melbetix.SuperLucky.Gameplay.Pickups;
using Melbetix.SuperLucky.Gameplay.Player;
using Melbetix.SuperLucky.Interactions;
using UnityEngine;
using UnityEngine.EventSystems;
using Melbetix.Unity.Debug;
using Melbetix.Core;
using Melbetix.Events;

/// <summary>
/// A bomb that is carried, aimed along a displayed arc and lobbed, exploding on impact
/// </summary>
public class LobbableBombController : MonoBehaviour
{
    [SerializeField]
    private float _lobSpeed = 4f;

    [SerializeField]
    private float _maximumLobSpeed = 5;

    [SerializeField]
    private int _numSegments = 8;

    [SerializeField]
    private float _segmentTimeDelay = 0.25f;

    [SerializeField]
    private float _spinSpeed = 720f;

    [SerializeField]
    private float _blastRadius = 4;

    [SerializeField]
    private float _blastForce = 20;

    [SerializeField]
    private float _gravityResistance = 0.5f;

    [SerializeField]
    private float _maxRange = 200;

    [SerializeField]
    private Color _targetInRangeColor = Color.green;

    [SerializeField]
    private Color _targetOutOfRangeColor = Color.red;

    [SerializeField]
    private Color _targetInRangeReticleColor = new Color(0.25f, 0.25f, 1, 0.5f);

    [SerializeField]
    private Color _targetOutOfRangeReticleColor = new Color(1, 0.25f, 0.25f, 0.5f);

    [SerializeField]
    private float _targetInRangeAnimSpeed = 0.08f;

    [SerializeField]
    private GameObject _arcIndicatorPrefab;

    [SerializeField]
    private GameObject _targetIndicator;

    [SerializeField]
    private bool _explode = true;

    [SerializeField]
    private bool _highArc;

    [SerializeField]
    private float _arcModifierUp = 0.7f;

    [SerializeField]
    private float _arcModifierDown = 2.0f;

    [SerializeField]
    private float _arcModifierLateral = 2.25f;

    [SerializeField]
    private Vector3 _arcModifierForwardVector = Vector3.forward;

    [SerializeField]
    private float _selfDestructDuration = 4.0f;

    private List<GameObject> _arcSegments = new List<GameObject>();

    #region Calculated Properties
    /// <summary>
    /// Gravity scaled by the unresisted fraction: with Physics.gravity.y = -9.81 and
    /// _gravityResistance = 0.5 this is -4.905. The aiming math and the arc preview both use this
    /// value.
    /// </summary>
    public float PersonalGravity { get { return Physics.gravity.y * (1f - _gravityResistance); } }

    public Vector3 PersonalGravityVector { get { return Physics.gravity * (1f - _gravityResistance); } }

    /// <summary>
    /// True only when the camera ray hits within _maxRange and a launch solution exists at or below
    /// _maximumLobSpeed.
    /// </summary>
    public bool TargetInRange { get; private set; }

    private float _throwTime;

    private Transform _lastParent;

    private PlayerController _player;

    private Vector3 _forward;

    private float _calculatedSpeed;

    private float _currentSpin;

    private bool _isHeld;

    public bool IsHeld
    {
        get
        {
            return _isHeld;
        }

        set
        {
            // Side effects run only on an actual change, so LateUpdate can assign the same value
            // every parent change without re-toggling indicators.
            if(_isHeld != value)
            {
                _isHeld = value;
                OnHeldStateChange();
            }
        }
    }

    public bool IsPrimed { get; private set; }

    private bool _indicatorsAreVisible;

    private bool IndicatorsAreVisible
    {
        get
        {
            return _indicatorsAreVisible;
        }

        set
        {
            if(_indicatorsAreVisible != value)
            {
                _indicatorsAreVisible = value;
                OnIndicatorsVisibleStateChange();
            }
        }
    }
    #endregion


    /// <summary>
    /// Letting go always hides the arc, and the target indicator's active state is made to match
    /// the held state.
    /// </summary>
    private void OnHeldStateChange()
    {
        if(!IsHeld)
        {
            IndicatorsAreVisible = false;
        }

        if(_targetIndicator != null && _targetIndicator.activeSelf != IsHeld)
        {
            _targetIndicator.SetActive(IsHeld);
        }
    }

    private void OnIndicatorsVisibleStateChange()
    {
        if(IndicatorsAreVisible)
        {
            // Positions are refreshed before the segments are activated, so they never appear at
            // stale positions.
            UpdateSegmentPositions();
        }

        foreach(var segment in _arcSegments)
        {
            if(segment != null)
            {
                segment.SetActive(IndicatorsAreVisible);
            }
        }
    }

    private void OnThrow(PickupController.ThrownEvent e)
    {
        IsHeld = false;
        IndicatorsAreVisible = false;
        if(_explode)
        {
            IsPrimed = true;
        }

        // Unparenting makes the next LateUpdate see a parent change to null, which keeps IsHeld
        // false.
        transform.parent = null;

        if(e.Thrower != null)
        {
            // Collisions with the thrower are ignored so the bomb does not hit the player who
            // threw it.
            HelperFunctions.ToggleIgnoreCollision(transform, e.Thrower, true, false);
        }

        //set the launch speed 
        _throwTime = Time.time;

        // Uses the direction and speed last solved by UpdateLocalRotation while held, so the throw
        // follows the previewed arc.
        GetComponent<Rigidbody>().velocity = _forward * _calculatedSpeed;

        var flatVelocity = _forward;
        flatVelocity.y = 0;

        if(_targetIndicator != null)
        {
            if(_explode)
            {
                Destroy(_targetIndicator);
            }
            else
            {
                _targetIndicator.SetActive(false);
            }
        }

        if(_explode)
        {
            // When _explode is set, the bomb explodes after this timeout even if it never
            // collides.
            HelperFunctions.DelayAction(this, Explode, _selfDestructDuration);
        }
    }

    private void LateUpdate()
    {
        // Held state is re-derived only when the parent changes: it counts as held only if a
        // PlayerController is found from the new parent.
        if(_lastParent != transform.parent)
        {
            var didGetHeld = false;
            _lastParent = transform.parent;
            if(_lastParent != null)
            {
                _player = HelperFunctions.FindComponent<PlayerController>(_lastParent);
                didGetHeld = _player != null;
            }

            IsHeld = didGetHeld;
        }

        if(IsHeld)
        {
            UpdateLocalRotation();
            UpdateSegmentPositions();
        }

        if(IsPrimed)
        {
            _currentSpin += _spinSpeed * Time.deltaTime;
            // While primed, the bomb faces along its velocity and rolls about that axis at
            // _spinSpeed degrees per second.
            GetComponent<Rigidbody>().MoveRotation(Quaternion.LookRotation(GetComponent<Rigidbody>().velocity) * Quaternion.AngleAxis(_currentSpin, Vector3.forward));

            // Removes the resisted share of gravity each frame. When the physics step applies full
            // gravity, the net result is PersonalGravityVector, the same acceleration the aim and
            // preview use.
            GetComponent<Rigidbody>().velocity -= Physics.gravity*_gravityResistance*Time.deltaTime;
        }
    }

    private void GraphTrajectory(float angle, Vector3 forward, Color color)
    {
        forward.y = 0;

        // Yaw comes from the flattened forward; pitch comes from rotating about Vector3.left, so a
        // positive angle tilts upward.
        var launchAngle = Quaternion.LookRotation(forward) * Quaternion.AngleAxis(angle, Vector3.left);
        var commonPosition = transform.position;
        var lastPosition = commonPosition;
        var velocity = launchAngle * Vector3.forward * _lobSpeed;

        // Steps 100 times at 0.05 s, simulating 5 s of flight at _lobSpeed under personal gravity.
        for(int i = 0; i < 100; i++)
        {
            velocity += PersonalGravityVector * 0.05f;
            commonPosition += velocity * 0.05f;
            lastPosition = commonPosition;
        }
    }

    //based on http://forum.unity3d.com/threads/need-to-launch-projectile-v0-and-landing-point-p-but-what-is-the-angle.315660/
    private float CalculateLaunchAngle(float distance, float elevation, Vector3 forward, float launchSpeed)
    {
        var velSquared = launchSpeed * launchSpeed;

        var velFour = velSquared * velSquared;

        var distSquared = distance * distance;

        var gravity = -PersonalGravity;

        // The discriminant of the projectile angle formula; when it is negative, Mathf.Sqrt yields
        // NaN, meaning no angle at this speed reaches the target. For example, with v = 4 and g =
        // 4.905, the flat range limit is v²/g ≈ 3.26, so a target 5 units away returns NaN.
        var bracket = Mathf.Sqrt(velFour - gravity * (gravity * distSquared + 2f * elevation * velSquared));
        if(float.IsNaN(bracket))
        {
            return float.NaN;
        }

        float angle;
        if(_highArc)
        {
            // The plus root gives the steeper of the two solutions. For v = 4, g = 4.905, distance
            // 2 and elevation 0, bracket ≈ 12.64, so the high arc is atan2(28.64, 9.81) ≈ 71.1°
            // and the low arc is atan2(3.36, 9.81) ≈ 18.9°. The result is in radians.
            angle = Mathf.Atan2(velSquared + bracket, gravity * distance);
        }
        else
        {
            angle = Mathf.Atan2(velSquared - bracket, gravity * distance);
        }

        GraphTrajectory(angle * Mathf.Rad2Deg, forward, Color.green);
        return angle;
    }

    //by Speed
    private float CalculateLaunchAngleAndSpeed(float distance, float elevation, Vector3 forward, out float speed)
    {
        var tempSpeed = _lobSpeed;
        var angle = CalculateLaunchAngle(distance, elevation, forward, tempSpeed);

        // Raises the speed in steps of 1, capped at _maximumLobSpeed, until a solution appears.
        // With the defaults 4 and 5, a flat target 5 units away fails at 4 but succeeds at 5,
        // whose range is about 5.1. If even the cap fails, the NaN angle is returned with speed
        // set to the cap.
        while(float.IsNaN(angle) && tempSpeed < _maximumLobSpeed)
        {
            tempSpeed = Mathf.Min(tempSpeed + 1, _maximumLobSpeed);
            angle = CalculateLaunchAngle(distance, elevation, forward, tempSpeed);
        }

        speed = tempSpeed;

        return angle;
    }

    private void UpdateLocalRotation()
    {
        //raycast params
        int shootableMask = 1 << LayerMask.NameToLayer("Default");
        RaycastHit rayInfo;

        // The camera direction is reshaped by ComputeForwardVector before casting, so the aim ray
        // is not exactly the view direction.
        Vector3 initialForward = ComputeForwardVector(UnityEngine.Camera.main.transform.forward);

        //the target is in range by default, that is the normal case
        var target = Vector3.zero;
        TargetInRange = true;
        IndicatorsAreVisible = true;
        if(Physics.Raycast(new Ray(UnityEngine.Camera.main.transform.position, initialForward), out rayInfo, _maxRange, shootableMask))
        {
            target = rayInfo.point;
        }
        else
        {
            // On a miss, the target is placed at the end of the ray and marked out of range, but
            // an angle is still solved toward that point.
            target = (UnityEngine.Camera.main.transform.position) + (initialForward * _maxRange);
            TargetInRange = false;
        }

        if(_targetIndicator != null)
        {
            if(!_targetIndicator.activeSelf)
            {
                _targetIndicator.SetActive(true);
            }
            // The reticle is pulled 0.5 units back along the ray toward the camera, so it sits in
            // front of the hit surface.
            _targetIndicator.transform.position = target - initialForward * 0.5f;
        }

        var targetPosition = target - transform.position;
        targetPosition.y = 0;

        // Distance is horizontal only; the height difference is passed separately as elevation, as
        // the launch angle formula expects.
        var distance = targetPosition.magnitude;

        var elevation = target.y - transform.position.y;

        var initialAngle = CalculateLaunchAngleAndSpeed(distance, elevation, target - transform.position, out _calculatedSpeed);
        if(float.IsNaN(initialAngle))
        {
            TargetInRange = false;
            // With no solution, the bomb launches along the camera's own pitch. Unity's
            // eulerAngles.x grows when looking down, so negating it gives an upward angle for
            // AngleAxis about Vector3.left. For example, a camera tilted 20° up has x = 340,
            // giving -340°, the same rotation as 20° upward.
            initialAngle = -UnityEngine.Camera.main.transform.rotation.eulerAngles.x;
        }
        else
        {
            initialAngle *= Mathf.Rad2Deg;
        }

        var lookAtOffset = target - transform.position;
        lookAtOffset.y = 0;

        _forward = (Quaternion.LookRotation(lookAtOffset) * Quaternion.AngleAxis(initialAngle, Vector3.left)) * Vector3.forward;

        if(_targetIndicator != null)
        {
            _targetIndicator.transform.rotation = UnityEngine.Camera.main.transform.rotation * Quaternion.AngleAxis(-90, Vector3.right);

            if(_targetIndicator.activeSelf != IsHeld)
            {
                _targetIndicator.SetActive(IsHeld);
            }
            UpdateTargetIndicatorColor(TargetInRange);
        }
    }

    private void UpdateTargetIndicatorColor(bool inRange)
    {
        if(_targetIndicator == null && _targetIndicator.GetComponent<Renderer>().material == null)
        {
            return;
        }

        // The reticle's "_TintColor" switches between the in-range and out-of-range reticle
        // colors.
        _targetIndicator.GetComponent<Renderer>().material.SetColor("_TintColor", inRange ? _targetInRangeReticleColor : _targetOutOfRangeReticleColor);
    }

    private void UpdateSegmentPositions()
    {
        if(transform.parent != null)
        {
            // Uses the same _forward and _calculatedSpeed the throw will use, so the preview
            // follows the actual launch.
            var velocity = _forward * _calculatedSpeed;
            var commonPosition = transform.position;
            var lastPosition = commonPosition;
            
            var trajColor = TargetInRange ? _targetInRangeColor : _targetOutOfRangeColor;

            for(int i = 0; i < _arcSegments.Count; i++)
            {
                float deltaTime;

                if(i == 0 && TargetInRange)
                {
                    // While in range, the first step length cycles from 0 to _segmentTimeDelay, so
                    // the whole chain slides along the arc. With the defaults, the cycle repeats
                    // every 0.25 / 0.08 = 3.125 s.
                    deltaTime = Mathf.Repeat(Time.time * _targetInRangeAnimSpeed, _segmentTimeDelay);
                }
                else
                {
                    deltaTime = _segmentTimeDelay;
                }

                var segment = _arcSegments[i];
                // Each later segment is _segmentTimeDelay seconds further along: 8 segments × 0.25
                // s preview about 2 s of flight. Velocity is updated before position in each step.
                velocity += PersonalGravityVector * deltaTime;
                commonPosition += velocity * deltaTime;
                segment.transform.position = commonPosition;
                segment.transform.rotation = Quaternion.LookRotation(velocity);

                if(segment.GetComponent<Renderer>() != null && segment.GetComponent<Renderer>().material != null)
                {
                    var matt = segment.GetComponent<Renderer>().material;

                    if(i == _arcSegments.Count - 1)
                    {
                        //only animate the last one
                        matt.SetColor("_TintColor", new Color(trajColor.r, trajColor.g, trajColor.b, 1 - (Mathf.Repeat(Time.time *_targetInRangeAnimSpeed, _segmentTimeDelay) / _segmentTimeDelay)));
                    }
                    else if(matt.GetColor("_TintColor") != trajColor)
                    {
                        matt.SetColor("_TintColor", trajColor);
                    }
                }
            }
        }
    }

    //If the camera is pointing too much upwards, the bomb will have to go too far up to go down. If it's pointing too much down it will go far down to go up. Therefore, this has to exist.
    private Vector3 ComputeForwardVector(Vector3 initialForward)
    {
        //local up
        var localOrigin = Quaternion.LookRotation(_arcModifierForwardVector.normalized, Vector3.up);

        //global up
        Quaternion localForward;
        // When the view is within about 45° of straight up or down (dot above 0.7), a horizontal
        // axis is used as the LookRotation up hint, because using Vector3.up there would be nearly
        // parallel to the forward vector.
        if(Vector3.Dot(initialForward, Vector3.up) > 0.7f)
        {
            localForward = Quaternion.LookRotation(initialForward, -Vector3.forward);
        }
        else if(Vector3.Dot(initialForward, -Vector3.up) > 0.7f)
        {
            localForward = Quaternion.LookRotation(initialForward, Vector3.forward);
        }
        else
        {
            localForward = Quaternion.LookRotation(initialForward, Vector3.up);
        }

        var localForwardEuler = localForward.eulerAngles;
        var localOriginEuler = localOrigin.eulerAngles;

        // Converts the angles from Unity's 0–360 form to signed values, so that for example 350°
        // becomes -10° before scaling.
        if(localForwardEuler.x > 180)
        {
            localForwardEuler.x -= 360;
        }
        if(localForwardEuler.y > 180)
        {
            localForwardEuler.y -= 360;
        }
        if(localForwardEuler.z > 180)
        {
            localForwardEuler.z -= 360;
        }

        localForwardEuler -= localOriginEuler;

        // Positive pitch means looking down, so downward aim is scaled by _arcModifierDown and
        // upward aim by _arcModifierUp. With the default origin, 10° down becomes 20° and 10° up
        // becomes -7°; a 10° yaw becomes 22.5° via _arcModifierLateral.
        if(localForwardEuler.x > 0)
        {
            localForwardEuler.x *= _arcModifierDown;
        }
        else
        {
            localForwardEuler.x *= _arcModifierUp;
        }

        localForwardEuler.y *= _arcModifierLateral;

        localForwardEuler += localOriginEuler;

        // Pitch and roll are clamped to ±89° so the result never points straight up or down.
        localForwardEuler.x = Mathf.Clamp(localForwardEuler.x, -89, 89);
        localForwardEuler.z = Mathf.Clamp(localForwardEuler.z, -89, 89);

        return (Quaternion.Euler(localForwardEuler) * Vector3.forward).normalized;
    }

    private void OnCollisionEnter()
    {
        // Contacts during the first 0.1 s after the throw do not detonate the bomb; non-explosive
        // or unthrown bombs never explode on contact.
        if(_explode && IsPrimed && Time.time > _throwTime + 0.1f)
        {
            Explode();
        }
    }

    private void Explode()
    {
        var aoeEvent = new AreaOfEffectEvent(transform.position);

        var affectedObjectColliders = Physics.OverlapSphere(transform.position, _blastRadius);
        foreach(var collider in affectedObjectColliders)
        {
            // Trigger colliders are skipped. Each solid collider in the radius receives both the
            // area-of-effect event and the explosion hit event.
            if(!collider.isTrigger)
            {
                var hitEvent = new LobbableBombExplosionHitEvent(transform.position, collider);
                collider.SendExplicitEvent(aoeEvent);
                collider.SendExplicitEvent(hitEvent);

                if(collider.GetComponent<Rigidbody>() != null)
                {
                    // The push is 25% directly away from the blast and 75% toward the camera.
                    // Because these two unit vectors are blended, the length ranges from 1 when
                    // they align down to 0.5 when they oppose, before scaling by _blastForce.
                    var force = ((collider.transform.position - transform.position)).normalized * 0.25f + ((UnityEngine.Camera.main.transform.position - collider.transform.position)).normalized * 0.75f;
                    collider.GetComponent<Rigidbody>().AddForceAtPosition(force * _blastForce, transform.position, ForceMode.Impulse);
                }
            }
        }

        EffectUtil.PlayEffect(this, "Bomb Explode");

        // Destroying the bomb also runs OnDestroy, which removes the detached target indicator.
        Destroy(gameObject);
    }

    private void Start()
    {
        if(_targetIndicator != null)
        {
            // Unparented so the reticle is placed purely in world space and the bomb's own
            // movement does not carry it along. Because of this, OnDestroy must remove it
            // explicitly.
            _targetIndicator.transform.parent = null;
        }

        _calculatedSpeed = _lobSpeed;

        this.RegisterEventHandler<PickupController.ThrownEvent>(OnThrow);

        if(_arcIndicatorPrefab != null)
        {
            // Creates _numSegments inactive segments parented to the bomb; they stay hidden until
            // the indicators are shown while held.
            for(int i = 0; i < _numSegments; i++)
            {
                var segment = GameObject.Instantiate(_arcIndicatorPrefab);
                segment.SetActive(false);
                segment.transform.parent = transform;
                _arcSegments.Add(segment);
            }
        }
        else
        {
            DebugMelbetix.LogError("No arc indicator prefab for lobbable bomb!");
        }
    }

    private void OnDestroy()
    {
        if(_targetIndicator != null)
        {
            Destroy(_targetIndicator);
        }
    }
}
