/*
 * Spawns a throwable when the shared action trigger fires and holds it kinematic on the throwable
 * animator, or on this object if there is none. After the animations, OnActionComplete detaches it
 * and launches it at a mapped target near the player. The range signal sets how far from the
 * player that target may be; beyond it, the player is aimed at directly.
 */
using Melbetix;
using Melbetix.SuperLucky;
using Melbetix.SuperLucky.EditorHelpers;
using Melbetix.SuperLucky.Gameplay.Player;
using Melbetix.Unity.Debug;
using Melbetix.Unity.Events;
using UnityEngine;

public class PiggyLauncherController : Element
{
    public GameObject BombPrefab;
    public Animator PiggyAnimator;
    public Animator ThrowableAnimator;

    [SharedTrigger(VisualLinkType.Trigger)]
    public string ActionTriggerName = "piggy_launch";
    [SharedTrigger(VisualLinkType.Signal)]
    public string RangeSignalName = "piggy_area_range";

    public string RequiredMappedTransform = "boulder_spawn";
    
    public string PiggyActionAnimTrigger = "Action";
    public string ThrowableActionAnimTrigger = "Action";

    /// <summary>
    /// Holds the last value received from the range signal and stays 0 until a signal arrives.
    /// </summary>
    private float _currentRange;
    private GameObject _currentObject;

    private void OnActionComplete()
    {
        if (PlayerController.Instance == null) return;
        if (_currentObject == null) return;
        
        // Finds the RequiredMappedTransform entry nearest the player within _currentRange. If none
        // is found, the throw aims at the player's own position.
        var target = MappedTransformDictionary.FindNearest(RequiredMappedTransform, PlayerController.Instance.transform.position, _currentRange);
        Vector3 targetPos;
        if (target != null)
        {
            targetPos = target.transform.position;
        }
        else
        {
            targetPos = PlayerController.Instance.transform.position;
        }
        var rb = _currentObject.GetComponent<Rigidbody>();
        if (rb != null)
        {
            // Unparenting the object and clearing isKinematic hand it back to physics before the
            // launch.
            rb.transform.parent = null;
            rb.isKinematic = false;
            HelperFunctions.LaunchAt(rb, targetPos, true, 5f);
        }
        else
        {
            DebugMelbetix.LogError("Current piggy throwable does not have a rigidbody! - " + _currentObject.name);
            Destroy(_currentObject);
        }
        // Cleared so that a repeated call does nothing until the next trigger spawns a new object.
        _currentObject = null;
    }

    private void OnActionTrigger()
    {
        if (BombPrefab == null) return;
        _currentObject = Instantiate(BombPrefab, Vector3.zero, Quaternion.identity);
        var rb = _currentObject.GetComponent<Rigidbody>();
        if (rb != null)
        {
            rb.isKinematic = true;
        }
        if (ThrowableAnimator != null)
        {
            // With worldPositionStays false, the object that spawned at the world origin ends up
            // at the parent's origin.
            _currentObject.transform.SetParent(ThrowableAnimator.transform, false);
            ThrowableAnimator.SetTrigger(ThrowableActionAnimTrigger);
        }
        else
        {
            _currentObject.transform.SetParent(transform, false);
        }

        if (PiggyAnimator != null)
        {
            PiggyAnimator.SetTrigger(PiggyActionAnimTrigger);
        }
        else
        {
            // Without a piggy animator, the throw happens right away within this call.
            OnActionComplete();
        }
    }

    private void OnRangeSignal(float signal)
    {
        _currentRange = signal;
    }
    private void Start()
    {
        SharedTrigger.Listen(this, OnActionTrigger, ActionTriggerName);
        SharedTrigger.ListenForSignal(this, OnRangeSignal, RangeSignalName);
    }

    private void OnDrawGizmos()
    {
        VisualLinkManager.DrawInputTrigger(ActionTriggerName, this);
        VisualLinkManager.DrawInputSignal(RangeSignalName, this);
    }
}
