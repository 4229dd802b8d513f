/*
 * Destroys its own GameObject once its particle system is no longer alive, or when it has none.
 */
using UnityEngine;
 
public class AutoDestroyParticleSystemOnceItCompletes : MonoBehaviour {
	private void Update() {
		if (GetComponent<ParticleSystem>() == null || !GetComponent<ParticleSystem>().IsAlive()) {
			Destroy(gameObject);
		}
	}
}
