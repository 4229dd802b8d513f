/*
 * Each frame, calls ManualUpdate on Target if Target implements IManualUpdate.
 */
using UnityEngine;
using Melbetix.Unity.Debug;

public class ManualUpdate : MonoBehaviour
{
    public MonoBehaviour Target;
    MonoBehaviour _lastTarget;
    IManualUpdate _updateTarget;

    // Update is called once per frame
    void Update()
    {
        // The interface cast is redone only when Target is reassigned; a target without
        // IManualUpdate yields null, so nothing is called.
        if (Target != _lastTarget)
        {
            _lastTarget = Target;
            _updateTarget = Target as IManualUpdate;
        }

        if (_updateTarget != null)
        {
            _updateTarget.ManualUpdate();
        }
    }
}
