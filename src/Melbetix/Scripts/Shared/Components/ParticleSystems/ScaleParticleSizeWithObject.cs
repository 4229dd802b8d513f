/*
 * Multiplies the particle system's start size by the length of the object's world scale vector.
 * Each time the object is enabled, it starts again from the size it first recorded.
 */
using UnityEngine;

public class ScaleParticleSizeWithObject : MonoBehaviour
{
    float _initialScale = -1.0f;

    void OnEnable()
    {
        if ( GetComponent<ParticleSystem>() != null )
        {
            // A negative value marks that nothing has been recorded yet, so later enables don't
            // compound the scaling.
            if ( _initialScale < 0.0f )
            {
                _initialScale = GetComponent<ParticleSystem>().startSize;
            }

            GetComponent<ParticleSystem>().startSize = _initialScale * transform.lossyScale.magnitude;
        }
    }

    void Start()
    {
        OnEnable();
    }
}
