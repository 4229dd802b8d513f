/*
 * Keeps an inactive copy of its object and, once the object is destroyed, instantiates that copy
 * at the recorded start pose after a delay. A copy exists only after SetRespawnInterval is called
 * with a non-negative value. OnDestroy hands the wait to a separate runner object, because a
 * coroutine stops when its own object is destroyed, and each respawned copy is re-armed with the
 * same interval.
 */
using System.Collections;
using UnityEngine;

namespace Melbetix.SuperLucky.Gameplay.Interactables.RespawnController
{
    // Brings its object back where it started, RespawnInterval seconds after it is destroyed (a negative interval: never).
    public class RespawnController : MonoBehaviour
    {
        public float RespawnInterval = -1f;
        private GameObject _template;
        private Vector3 _position;
        private Quaternion _rotation;
        private static bool _quitting;

        private class Runner : MonoBehaviour
        {
        }

        private void Start()
        {
            _position = transform.position;
            _rotation = transform.rotation;
        }

        public void SetRespawnInterval(float seconds)
        {
            RespawnInterval = seconds;
            if (seconds >= 0f && _template == null)
            {
                // The object is switched off while copied so the template is created inactive and
                // runs none of its own behaviour; its earlier active state is then restored.
                bool wasActive = gameObject.activeSelf;
                gameObject.SetActive(false);
                _template = Instantiate(gameObject);
                _template.name = name;
                gameObject.SetActive(wasActive);
            }
        }

        private void OnApplicationQuit()
        {
            // Set on quit so that objects destroyed during shutdown start no respawn runners.
            _quitting = true;
        }

        private void OnDestroy()
        {
            if (_quitting || RespawnInterval < 0f || _template == null)
                return;
            var runner = new GameObject("Respawn " + name).AddComponent<Runner>();
            runner.StartCoroutine(Respawn(runner.gameObject, _template, RespawnInterval, _position, _rotation));
        }

        private static IEnumerator Respawn(GameObject runner, GameObject template, float delay, Vector3 position, Quaternion rotation)
        {
            yield return new WaitForSeconds(delay);
            // If the template was destroyed in the meantime, nothing respawns and only the runner
            // is removed.
            if (template != null)
            {
                var respawned = Instantiate(template, position, rotation);
                respawned.name = template.name;
                respawned.SetActive(true);
                // The new copy makes its own template here, so the cycle repeats every time it is
                // destroyed.
                respawned.GetComponent<RespawnController>().SetRespawnInterval(delay);
            }
            Destroy(runner);
        }
    }
}
