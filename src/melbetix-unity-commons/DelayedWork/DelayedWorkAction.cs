/*
 * Wraps a callback to be run later together with the Component it belongs to, and reports through
 * IsValid whether running it still makes sense. When a target is given, the action subscribes to a
 * DelayedWorkComponent on the target's GameObject, so destroying that object clears this action's
 * references.
 */
using System;
using UnityEngine;
using Melbetix.Unity.Debug;

public class DelayedWorkAction
{
    public DelayedWorkAction(Component target, System.Action workCallback, Func<bool> validator = null)
    {
        TargetObject = target;

        if (TargetObject != null)
        {
            _targetGo = TargetObject.gameObject;
            var workComponent = _targetGo.EnsureComponent<DelayedWorkComponent>();
            if (workComponent != null)
            {
                workComponent.WorkAction += delegate ()
                {
                    InvalidateTargetObject();
                };
            } 
        } 
        // A null target makes IsValid false from the start.
        ValidTargetObject = TargetObject != null;

        WorkCallback = workCallback;
        Enabled = true;
        _validator = validator;
    }

    public Component TargetObject { get; private set; }

    public bool ValidTargetObject { get; private set; }
    
    public bool Enabled { get; set; }

    public System.Action WorkCallback { get; set; }

    public bool IsValid
    {
        get
        {
            if (!Enabled)
            {
                return false;
            }
            if (!ValidTargetObject)
            {
                return false;
            }
            // A supplied validator decides alone, and the active-in-hierarchy check below then no
            // longer applies.
            if (_validator != null)
            {
                return _validator();
            }
            return (_targetGo != null) && _targetGo.activeInHierarchy;
        }
    }

    private Func<bool> _validator;
    private GameObject _targetGo;
    
    public void InvalidateTargetObject()
    {
        TargetObject = null;
        _targetGo = null;
        ValidTargetObject = false;
    }

    /// <summary>
    /// Does not consult IsValid, so callers check it first.
    /// </summary>
    public void DoWork()
    {
        WorkCallback();
    }
}
