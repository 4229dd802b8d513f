/*
 * Spawns a lightning prefab at random intervals at a fixed distance from the player, roughly in
 * the direction the main camera faces. Each frame, Update counts a timer down, but only while a
 * PlayerController instance exists. When the timer runs out, it picks a spawn point, optionally
 * plays a named effect there, creates the prefab, and then draws a new interval between the min
 * and max settings.
 */
#nullable disable
using Melbetix.SuperLucky.Gameplay.Player;
using UnityEngine;

#nullable disable
namespace Melbetix.SuperLucky.Effects
{
  using Camera = UnityEngine.Camera;
  public class SpawnLightning : MonoBehaviour
  {
    [SerializeField]
    private GameObject _lightningObject;
    [SerializeField]
    private string _playSpawnEffect;
    [SerializeField]
    private float _spawnTimeMin = 5f;
    [SerializeField]
    private float _spawnTimeMax = 10f;
    [SerializeField]
    private float _distanceToSpawn = 50f;
    /// <summary>
    /// This is the delay before the first strike, and it only runs down once a player exists.
    /// </summary>
    private float _timer = 5f;

    private void Start()
    {
    }

    private void Update()
    {
      if ((Object) PlayerController.Instance == (Object) null)
        return;
      this._timer -= Time.deltaTime;
      if ((double) this._timer > 0.0)
        return;
      Vector3 playerPosition = PlayerController.Instance.transform.position;
      // Adding a random x/z offset in [-1,1] to the camera's forward vector, flattening it and
      // normalizing it scatters strikes within a rough cone ahead of the view. Each strike lands
      // exactly _distanceToSpawn away. If the sum comes out near zero, Normalize yields zero, and
      // the strike lands on the player.
      Vector3 randomOffset = new Vector3(Random.Range(-1f, 1f), 0.0f, Random.Range(-1f, 1f));
      Vector3 forward = Camera.main.transform.forward;
      Vector3 spawnDirection = randomOffset + forward;
      spawnDirection.y = 0.0f;
      spawnDirection.Normalize();
      Vector3 spawnPosition = playerPosition + spawnDirection * this._distanceToSpawn;
      // The height comes from this spawner's own transform rather than the player's, so strikes
      // sit at a fixed height.
      spawnPosition.y = this.transform.position.y;
      if ((Object) this._lightningObject != (Object) null)
      {
        if (!string.IsNullOrEmpty(this._playSpawnEffect))
          Effect.PlayUnattached(this._playSpawnEffect, spawnPosition, Quaternion.identity);
        Object.Instantiate<GameObject>(this._lightningObject, spawnPosition, Quaternion.identity);
      }
      // The timer is rerolled even when no prefab is assigned, so the cadence keeps running.
      this._timer = Random.Range(this._spawnTimeMin, this._spawnTimeMax);
    }
  }
}
