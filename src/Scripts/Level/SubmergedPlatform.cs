/*
 * Raises a spawned platform by _riseHeightOffset, holds it at the top, lowers it back, and
 * destroys it after _timeToLive seconds. Two coroutines start together, and each times itself from
 * its own start clock.
 */
using UnityEngine;
using System.Collections;

namespace SuperLucky.Scripts.Gameplay.Platforms
{
	  public class SubmergedPlatform : MonoBehaviour
    {
        [SerializeField] 
        private float _riseHeightOffset = 1f;

        [SerializeField] 
        private float _riseDuration = 0.9f;

        [SerializeField]
        private float _fallDuration = 0.9f;
        
        [SerializeField]
        private float _timeToLive = 6f;

        // Use this for initialization
        private void Start()
        {
          StartCoroutine(RiseFallRoutine(gameObject));
          StartCoroutine(DespawnRoutine(gameObject));
        }

        private IEnumerator DespawnRoutine(GameObject spawn)
        {
          var timer = Time.time;
          
          while (Time.time - timer < _timeToLive)
          {
            yield return null;
          }

          if (spawn != null)
            Destroy(spawn);
        }

        private IEnumerator RiseFallRoutine(GameObject spawn)
        {
          var timer = Time.time;
          var spawnPos = spawn.transform.position;
          var risePos = spawn.transform.position + new Vector3(0, _riseHeightOffset, 0);
          
          while (Time.time - timer < _riseDuration)
          {
            spawn.transform.position = Vector3.Lerp(spawnPos, risePos, (Time.time - timer) / _riseDuration);
            yield return null;
          }

          // With the defaults the platform holds at the top until 6 − 0.9 = 5.1 seconds, then
          // falls while DespawnRoutine destroys it at 6 seconds.
          while (Time.time - timer < _timeToLive - _fallDuration)
          {
            yield return null;
          }

          var fallTimer = Time.time;
          // The condition stays true once reached, so this loop runs until the object is
          // destroyed; the fall fraction is measured from fallTimer.
          while (Time.time - timer >= _timeToLive - _fallDuration)
          {
            spawn.transform.position = Vector3.Lerp(risePos, spawnPos, (Time.time - fallTimer) / _fallDuration);
            yield return null;
          }
        }
    }
}
