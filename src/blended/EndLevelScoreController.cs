/*
 * Runs the end-of-level bean shower. After _boomDelay, Boom turns on the confetti and fires an
 * initial burst. Update then spawns the remaining beans at a rate proportional to how many are
 * left, so the flow tapers off. Each bean gets a random, mostly forward velocity and spin.
 */
using UnityEngine;

public class EndLevelScoreController : MonoBehaviour
{
 [SerializeField]
 private int _totalBeansToSpawn = 100;
 [SerializeField]
 private float _boomDelay = 3f;
 [SerializeField]
 private int _initialBeanBurst = 10;
 [SerializeField]
 private float _beanRatioToSpawnPerSecond = 2f;
 [SerializeField]
 private GameObject _prefabToSpawn;
 [SerializeField]
 private GameObject _confettiParticle;
 [SerializeField]
 private Transform _spawnPosition;
 private int _beansRemaining;
 private float _currentBeansPerSecond;
 private bool _startedSpawning;
 private void SpawnBean()
 {
  if (this._prefabToSpawn != null)
  {
   GameObject bean = Object.Instantiate<GameObject>(this._prefabToSpawn, this._spawnPosition.position, this._spawnPosition.rotation);
   // The spawned bean is set to ignore collisions with this object, so it is not blocked by its
   // own emitter.
   HelperFunctions.ToggleIgnoreCollision(bean.transform, base.transform, true, false);
   if (bean.GetComponent<Rigidbody>() != null)
   {
    // onUnitSphere plus forward gives a z component between 0 and 2, scaled to between 0 and 40.
    // Sideways and upward components stay within ±4, so beans fly mostly out along the spawn
    // point's forward axis.
    Vector3 localVelocity = Vector3.Scale(Random.onUnitSphere + Vector3.forward, new Vector3(4f, 4f, 20f));
    Vector3 velocity = this._spawnPosition.right * localVelocity.x + this._spawnPosition.up * localVelocity.y + this._spawnPosition.forward * localVelocity.z;
    bean.GetComponent<Rigidbody>().velocity = velocity;
    bean.GetComponent<Rigidbody>().angularVelocity = Random.onUnitSphere * 2f;
   }
  }
 }
 private void SpawnBeanIfAnyRemain()
 {
  if (this._beansRemaining > 0)
  {
   this._beansRemaining--;
   this.SpawnBean();
  }
 }
 private void Start()
 {
  HelperFunctions.DelayAction(this, new System.Action(this.Boom), this._boomDelay);
 }
 private void Boom()
 {
  // The flag stops Boom from restarting the shower while one is running.
  if (!this._startedSpawning)
  {
   this._startedSpawning = true;
   if (this._confettiParticle != null)
   {
    this._confettiParticle.SetActive(true);
   }
   // If _initialBeanBurst is larger than the total, the burst stops at the total, because each
   // spawn checks the remaining count.
   this._beansRemaining = this._totalBeansToSpawn;
   for (int i = 0; i < this._initialBeanBurst; i++)
   {
    this.SpawnBeanIfAnyRemain();
   }
  }
 }
 private void Update()
 {
  if (this._startedSpawning)
  {
   if (this._beansRemaining > 0)
   {
    // Rate is remaining beans times the ratio, per second, with fractions carried over. For
    // example, 90 remaining, ratio 2 and a frame of 0.016 s add 2.88, so 2 beans spawn and 0.88
    // carries to the next frame.
    this._currentBeansPerSecond += (float)this._beansRemaining * this._beanRatioToSpawnPerSecond * Time.deltaTime;
    int beansToSpawn = (int)this._currentBeansPerSecond;
    if (beansToSpawn > 0)
    {
     this._currentBeansPerSecond -= (float)beansToSpawn;
     for (int i = 0; i < beansToSpawn; i++)
     {
      this.SpawnBeanIfAnyRemain();
     }
    }
   }
   else
   {
    this._startedSpawning = false;
   }
  }
 }
}
