/*
 * After each enable, checks the particle system every half second. Once it has finished, it
 * deactivates the object and returns it to Pool if one was assigned.
 */
using System.Collections;
using Melbetix.Core.Pool;
using UnityEngine;

[RequireComponent (typeof(ParticleSystem))]
public class ParticleSystemReturnToPoolOnFinish : MonoBehaviour
{
    public ObjectPool<GameObject> Pool
    {
        get;
        set;
    }

    void OnEnable()
    {
        StartCoroutine(CheckIfAlive());
    }

    IEnumerator CheckIfAlive()
    {
        while (true)
        {
            yield return new WaitForSeconds(0.5f);

            // IsAlive(true) also counts child particle systems, so the object is kept until all of
            // them have finished.
            if (!GetComponent<ParticleSystem>().IsAlive(true))
            {
                gameObject.SetActive(false);
                if (Pool != null)
                {
                    Pool.ReleaseObject(gameObject);
                }
                break;
            }
        }
    }
}
