using UnityEngine;

public class DisableCollidersWhileReloadingLevel : MonoBehaviour
{
    private Collider[] _colliders;
    private float _timeRemaining;
    private bool _colliderState = true;

    private void SetColliderState(bool state)
    {
        // Because the GameObject itself may, in fact, not actually be active at the time 
        // we call Start(), we need to just go off our known list of colliders.
        if (_colliderState != state)
        {
            _colliderState = state;
            for (int i = 0; i < _colliders.Length; ++i)
            {
                Collider c = _colliders[i];
                if (c == null)
                {
                    continue;
                }

                c.enabled = _colliderState;
            }
        }
    }

    // Update is called once per frame
    private void Update()
    {
        if (GameHook.Instance != null && GameHook.Instance.TransitioningTolevel)
        {
            SetColliderState(false);
            _timeRemaining = 3;
        }
        else if (_timeRemaining > 0)
        {
            _timeRemaining -= Time.deltaTime;
        }
        else
        {
            SetColliderState(true);
        }
    }

    private void Start()
    {
        _colliders = GetComponentsInChildren<Collider>();
    }
}
