/*
 * Base class for NPC motors. It holds the target speed and the acceleration settings that
 * subclasses read in ApplyMotor. Acceleration can be temporarily overridden. Rotation is disabled
 * while any object holds a rotation lock. Position and Rotation pass straight through to the
 * transform.
 */
using System;
using Melbetix.SuperLucky.Utilities;
using UnityEngine;

public abstract class NPCWaypointMotor : NPCModifier
{
    private ExistenceLock _rotationLockManager;
    
    public float TargetSpeed
    {
        get;
        set;
    }
    public abstract void ApplyMotor(Vector3 targetPoint, float deltaTime);

    public float Deceleration = 5;
    public float _acceleration = 64;

    private float _accelerationOverride;
    private bool _hasAccelerationOverride;
    private bool _rotationEnabled = true;

    private void Awake()
    {
        // Created in Awake, so AddRotationLock, RemoveRotationLock and RotationEnabled need Awake
        // to have run first.
        _rotationLockManager = new ExistenceLock(OnLockStateChanged);
    }

    private void OnLockStateChanged(bool isLocked)
    {
        
    }

    public void AddRotationLock(UnityEngine.Object lockObject)
    {
        _rotationLockManager.AddLock(lockObject);
    }

    public void RemoveRotationLock(UnityEngine.Object lockObject)
    {
        _rotationLockManager.RemoveLock(lockObject);
    }

    public bool RotationEnabled
    {
        get { return !_rotationLockManager.IsLocked; }
    }

    public Vector3 Position
    {
        get
        {
            return transform.position;
        }
        set
        {
            transform.position = value;
        }
    }

    public Quaternion Rotation
    {
        get
        {
            return transform.rotation;
        }

        set
        {
            transform.rotation = value;
        }
    }

    protected float Acceleration
    {
        get
        {
            // While an override is set it replaces the configured value; the setter writes only
            // the configured value, which becomes visible again after ClearAccelerationOverride.
            return _hasAccelerationOverride ? _accelerationOverride : _acceleration;
        }
        set
        {
            _acceleration = value;
        }
    }

    public void SetAccellerationOverride(float accel)
    {
        _hasAccelerationOverride = true;
        _accelerationOverride = accel;
    }

    public void ClearAccelerationOverride()
    {
        _hasAccelerationOverride = false;
    }


    protected bool CanChangeVelocity
    {
        get
        {
            // Motors should only set velocity on a rigidbody that exists and is not kinematic.
            return GetComponent<Rigidbody>() != null && !GetComponent<Rigidbody>().isKinematic;
        }
    }
}
