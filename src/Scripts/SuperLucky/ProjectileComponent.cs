/*
 * Spawns effects for a projectile. Entering a trigger on the Water layer places a platform at its
 * position that is destroyed after five seconds. Impact leaves an impact effect for two seconds
 * and destroys the projectile.
 */
using Melbetix.Unity.Debug;
using UnityEngine;

public class ProjectileComponent : MonoBehaviour
{
    [SerializeField]
    private GameObject _impactPrefab;

    [SerializeField]
    private GameObject _platformPrefab;

	
    // Use this for initialization
    void Start ()
	{
	}

    private void Impact()
    {
        if (_impactPrefab != null)
        {
            GameObject impactObject = GameObject.Instantiate(_impactPrefab, transform.position, Quaternion.identity);

            GameObject.Destroy(impactObject, 2f);
        }

        GameObject.Destroy(gameObject);
    }

    // Update is called once per frame
    void Update ()
	{
	}

    void OnTriggerEnter(Collider other)
    {
        // The projectile itself is not destroyed on entering water; only the platform is spawned.
        if (other.gameObject.layer == LayerMask.NameToLayer("Water"))
		{
            if(_platformPrefab != null)
			{
			    GameObject playPlatform = GameObject.Instantiate(_platformPrefab, transform.position, Quaternion.identity);
                GameObject.Destroy(playPlatform, 5.0f);
			}
		}

    }
}
