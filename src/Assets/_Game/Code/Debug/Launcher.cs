/*
 * Launches copies of a prefab from a launch point, either at a target or straight along the
 * point's forward axis, on a timer, and turns the launcher toward the target between shots. Update
 * drives a small state machine: it waits out an initial delay while turning, then launches
 * whenever the interval timer has run out and fewer than the allowed number of launched objects
 * still exist. Destroyed launched objects are pruned from the active list at the start of each
 * frame, which frees slots for new launches. Launch resets the interval timer and counts toward
 * the total cap.
 */
using UnityEngine;
using System.Collections.Generic;

public class Launcher : MonoBehaviour
{
    [SerializeField]
    public GameObject _target;
    [SerializeField]
    private GameObject _prefab;
    [SerializeField]
    private Transform _launchPoint;

    [SerializeField]
    private float _defaultSpeed = 6 * Mathf.Sqrt(2);
    [SerializeField]
    private float _maxSpeed = 20;
    [SerializeField]
    private float _maxRotationSpeed = 90;
    [SerializeField]
    private float _torqueSpeed = 5;

    [SerializeField]
    private bool _useTorque;

    [SerializeField]
    private float _delayBeforeTurn = .15f;

    [SerializeField]
    private int _maxSimultaneous = 1;
    [SerializeField]
    private int _totalToLaunch = 10;
    [SerializeField]
    private float _launchInterval = .5f;


    [SerializeField]
    private float _initialDelay = 1;

    [SerializeField]
    private bool _launchOnEnable;

    [SerializeField]
    private bool alignBeforeLaunch;

    private float _elapsed;
    /// <summary>
    /// Seconds left until the next launch is allowed; it starts at 0, so the first launch can
    /// happen as soon as the state is Launching.
    /// </summary>
    private float _nextLaunchDelay;

    private float _launchAngle = 45 / 180.0f * Mathf.PI;

    private NPCVisualElement visualElement;

    private enum eLauncherState
    {
        Waiting,
        Launching,
        Done
    }

    private eLauncherState _state;

    private List<GameObject> _activeLaunchedObjects;
    private List<GameObject> _cleanupList;
    private int _totalLaunched;

    private void Awake()
    {
        _elapsed = 0;
        // A zero initial delay skips the Waiting state, so launching begins on the first Update.
        _state = _initialDelay == 0 ? eLauncherState.Launching : eLauncherState.Waiting;
        _activeLaunchedObjects = new List<GameObject>();
        _cleanupList = new List<GameObject>();
        _totalLaunched = 0;
    }

    private void Start()
    {
        visualElement = GetComponent<NPCVisualElement>();

        // Elevation of the launch point's forward axis above the horizontal: a forward axis tilted
        // 45° up gives acos(cos 45°) = 45°, and 90° - 45° = 45°; a level forward gives 90° - 90° =
        // 0.
        _launchAngle = Mathf.PI / 2 - Mathf.Acos(Vector3.Dot(_launchPoint.forward, Vector3.up));
        Melbetix.Unity.Debug.DebugMelbetix.LogError("Launch Angle: " + _launchAngle * Mathf.Rad2Deg);
    }

    private void OnEnable()
    {
        // Clearing the delay lets the next CanLaunch pass at once when the object is re-enabled,
        // instead of finishing the old interval.
        if (_launchOnEnable)
            _nextLaunchDelay = 0f;
    }

    private void Update()
    {
        CleanupActives();

        _elapsed += Time.deltaTime;

        // The interval countdown pauses while the active-object cap is full, so the next interval
        // only runs while a slot is free.
        if (_activeLaunchedObjects.Count < _maxSimultaneous)
        {
            _nextLaunchDelay -= Time.deltaTime;
        }

        switch(_state)
        {
            case eLauncherState.Waiting:
                TurnTowardTarget();

                if(_elapsed >= _initialDelay)
                {
                    _state = eLauncherState.Launching;
                }
                break;
            case eLauncherState.Launching:
                if(CanLaunch())
                {
                    Launch();
                }
                else if (_launchInterval - _nextLaunchDelay >= _delayBeforeTurn)
                {
                    TurnTowardTarget();
                }
                break;
            case eLauncherState.Done:
                break;
        }
    }

    private void TurnTowardTarget()
    {
        if(_target != null)
        {
            Vector3 headVector = _target.transform.position - transform.position;
            // Flattening to the horizontal plane keeps the launcher turning only around the
            // vertical axis.
            headVector.y = 0;
            headVector.Normalize();

            Quaternion desiredRotation = Quaternion.LookRotation(headVector);
            // Rotation is capped at _maxRotationSpeed degrees per second, so large turns take
            // several frames.
            transform.rotation = Quaternion.RotateTowards(transform.rotation, desiredRotation, _maxRotationSpeed * Time.deltaTime);
        }
    }

    private void SetState(eLauncherState newState)
    {
        if(newState == _state)
            return;

        switch(newState)
        {
            case eLauncherState.Waiting:
                break;
            case eLauncherState.Launching:
                _nextLaunchDelay = 0;
                break;
            case eLauncherState.Done:
                break;
        }
    }

    private void CleanupActives()
    {
        foreach(var value in _activeLaunchedObjects)
        {
            // Unity's overloaded == reports destroyed objects as null, so this finds launched
            // objects that have since been destroyed.
            if(value == null)
            {
                _cleanupList.Add(value);
            }
        }

        // Removal happens in a second pass because changing _activeLaunchedObjects inside its own
        // foreach would throw.
        foreach(var value in _cleanupList)
        {
            _activeLaunchedObjects.Remove(value);
        }

        _cleanupList.Clear();
    }

    private bool CanLaunch()
    {
        if(_nextLaunchDelay > 0)
        {
            return false;
        }

        if(_activeLaunchedObjects.Count >= _maxSimultaneous)
        {
            return false;
        }

        // A total of 0 means no limit on how many objects are launched.
        if(_totalToLaunch == 0)
        {
            return true;
        }

        if(_totalLaunched >= _totalToLaunch)
        {
            return false;
        }

        return true;
    }

    private void Launch()
    {
        if (visualElement != null)
        {
            visualElement.TriggerAttack();
        }

        float launchSpeed = _defaultSpeed;

        GameObject newBlob = GameObject.Instantiate(_prefab);
        newBlob.transform.position = _launchPoint.position;

        if(alignBeforeLaunch)
        {
            newBlob.transform.rotation = _launchPoint.rotation;
        }

        // The prefab is expected to carry a Rigidbody, which both launch paths below use.
        Rigidbody r = newBlob.GetComponent<Rigidbody>();

        if (_target != null)
        {
            HelperFunctions.LaunchAt(r, _target.transform.position, false, _defaultSpeed);
        }
        else
        {
            // VelocityChange applies the speed directly as velocity regardless of mass; the
            // default of 6√2 is about 8.49 units per second.
            r.AddForce(_launchPoint.forward * launchSpeed, ForceMode.VelocityChange);
        }

        if (_useTorque)
        {
            // Random spin around the launch point's right and forward axes, each between
            // -_torqueSpeed and _torqueSpeed.
            r.AddTorque(_launchPoint.right * Random.Range(-1 * _torqueSpeed, _torqueSpeed));
            r.AddTorque(_launchPoint.forward * Random.Range(-1 * _torqueSpeed, _torqueSpeed));
        }

        _activeLaunchedObjects.Add(newBlob);
        _totalLaunched++;
        _nextLaunchDelay = _launchInterval;

        if (_totalLaunched >= _totalToLaunch)
        {
            SetState(eLauncherState.Done);
        }
    }
}
