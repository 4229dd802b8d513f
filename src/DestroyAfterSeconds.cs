using System;
using UnityEngine;

// Ends its object Lifetime seconds after it is enabled: hands it to the destroy callback (a pool) if set, else destroys it.
public class DestroyAfterSeconds : MonoBehaviour
{
    public float Lifetime = 2f;
    private float _remaining;
    private Action<GameObject> _onDestroy;

    private void OnEnable()
    {
        ResetLifetime();
    }

    public void SetDestroyCallback(Action<GameObject> onDestroy)
    {
        _onDestroy = onDestroy;
    }

    public void ResetLifetime()
    {
        _remaining = Lifetime;
    }

    private void Update()
    {
        _remaining -= Time.deltaTime;
        if (_remaining > 0f)
            return;
        if (_onDestroy != null)
            _onDestroy(gameObject);
        else
            Destroy(gameObject);
    }
}
