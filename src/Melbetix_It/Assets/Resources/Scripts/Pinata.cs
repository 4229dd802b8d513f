/*
 * Turns this object into a breakable container. Start registers for player collisions, and fast or
 * stomping hits fling copies of a prefab outward. The object is destroyed once it shatters.
 */
using UnityEngine;
using Melbetix.Events;
using Melbetix.SuperLucky.Gameplay.Player;

public class Pinata : MonoBehaviour {

    [SerializeField] GameObject _prefabToSpawn;
    [SerializeField] int _scatterCount = 10;
    [SerializeField] float _minDelayBetweenHits = 0.1f;
    [SerializeField] int _hitsRemainingToExplode = 3;
    float _lastHit;

    void SpawnBean() {
        if (_prefabToSpawn != null) {
            GameObject bean = Instantiate(_prefabToSpawn, transform.position, transform.rotation);

            HelperFunctions.ToggleIgnoreCollision(bean.transform, transform, true, false);

            if (bean.GetComponent<Rigidbody>() != null) {
                // Adding Vector3.up keeps the y component between 0 and 2 before scaling, so each
                // copy flies upward at up to 40 and sideways at most 4 on each horizontal axis.
                bean.GetComponent<Rigidbody>().velocity = Vector3.Scale(Random.onUnitSphere + Vector3.up, new Vector3(4f, 20f, 4f));
                bean.GetComponent<Rigidbody>().angularVelocity = Random.onUnitSphere * 2f;
            }

        }       
    }

    void Shatter() {
        for (int i = 0; i < _scatterCount; i++) {
            SpawnBean();
        }

        Destroy(gameObject);
    }

	void OnPlayerHit(PlayerCollisionEvent e) {
        bool fullyCharged = e.Controller.AttackController.IsStomping;
        if (e.Controller.PickedUpObject != transform) {

            if (Time.time > _lastHit + _minDelayBetweenHits) {

                
                if (fullyCharged || e.Controller.Velocity.sqrMagnitude > 8 * 8) {
                    
                    // The post-decrement tests the old count: starting at 3, the first three
                    // qualifying hits each spawn one copy and the fourth shatters, while a stomp
                    // shatters at once.
                    if (fullyCharged || _hitsRemainingToExplode-- <= 0) {

                        Shatter();
                    } else {
                        SpawnBean();
                    }
                    _lastHit = Time.time;
                }
            }
        }
    }

	void Start () {
		this.RegisterEventHandler<PlayerCollisionEvent>(OnPlayerHit, true);
	}
}
