/*
 * Raises WorkAction from OnDestroy so subscribed delayed actions can release their destroyed
 * target.
 */
using System;
using UnityEngine;
using Melbetix.Unity.Debug;

public class DelayedWorkComponent : MonoBehaviour
{
    public Action WorkAction;

    void OnDestroy()
    {
        if (WorkAction != null)
        {
            WorkAction();
        }
    }
}
