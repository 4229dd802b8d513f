/*
 * Fades this object's child renderer by how far Watch sits above it vertically. It writes a _Alpha
 * shader value into a per-object material copy that is destroyed along with the object.
 */
using UnityEngine;

public class FadeOnDistance : MonoBehaviour {

    public Transform Watch;
    public float MaxDistance;

    private Renderer _renderer;
    private Material _material;

    void Start()
    {
        _renderer = GetComponentInChildren<Renderer>();
        _material = _renderer.material;
        _renderer.sharedMaterial = _material;
        MaxDistance = MaxDistance / 2f;
    }

    void OnDestroy()
    {
        if (_material != null)
        {
            Destroy(_material);
            _material = null;
        }
    }

    void LateUpdate()
    {
        if (Watch == null)
            return;

        float distance = Watch.position.y - transform.position.y;
        // MaxDistance was halved in Start, so with 10 set, alpha is 1 up to 5 units, 0.5 at 7.5,
        // and 0 from 10 upward.
        float alpha = 1f - Mathf.Clamp01((distance - MaxDistance) / MaxDistance);

        _material.SetFloat("_Alpha", alpha);
    }
}
