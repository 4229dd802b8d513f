/*
 * Spawns copies of a log prefab at this object's starting pose on a fixed interval. It can also
 * prefill the path on enable with logs spaced along the forward axis.
 */
using System.Collections;
using UnityEngine;

public class fallinglogspawner : MonoBehaviour
{
	public GameObject spawnLog;
	public float spawnTimer = 7f;
	public float spawnDelay;
	public float logLife = 70f;
	public bool prewarm = true;
	public bool startLogs;
	private Vector3 _spawnPos;
	private Quaternion _spawnRot;
	public float logTimer;
	public float delaySTimer;

	private void Start()
	{
		if (spawnLog == null)
		{
			return;
		}

		this._spawnPos = base.transform.position;
		this._spawnRot = base.transform.rotation;
	}

	private void OnEnable()
	{
		if (this.prewarm)
		{
			base.StartCoroutine(this.Prewarm());
		}
	}

	/// <summary>
	/// spawnTimer must be positive for the loop to end. Example: logLife 70 and spawnTimer 7 give
	/// ten logs at offsets 0, 7, …, 63, as lifeRemaining falls from 70 to 0.
	/// </summary>
	private IEnumerator Prewarm()
	{
		// OnEnable runs before Start, so waiting for frame ends lets Start record the spawn pose
		// first.
		yield return new WaitForEndOfFrame();
		yield return new WaitForEndOfFrame();
		float lifeRemaining = this.logLife;
		int i = 0;
		while (lifeRemaining > 0f)
		{
			float offset = i * this.spawnTimer;
			if (lifeRemaining > 0f)
			{
				this.SpawnLog(lifeRemaining, offset);
			}
			lifeRemaining -= this.spawnTimer;
			i++;
		}
		yield return null;
	}

	private void Update()
	{
	}

	/// <summary>
	/// lifeRemaining is not used. Position is the stored start position plus offset along the
	/// current forward direction.
	/// </summary>
	private GameObject SpawnLog(float lifeRemaining, float offset = 0f)
	{
		return Object.Instantiate<GameObject>(this.spawnLog, this._spawnPos + base.transform.forward * offset, this._spawnRot);
	}

	private void FixedUpdate()
	{
		if (spawnLog == null)
		{
			return;
		}
		// Inside FixedUpdate, Time.deltaTime is the fixed step. Spawning begins once delaySTimer
		// passes spawnDelay, then repeats each time logTimer exceeds spawnTimer.
		logTimer += Time.deltaTime;
		delaySTimer += Time.deltaTime;
		if (delaySTimer > spawnDelay)
		{
			startLogs = true;
		}
		if (startLogs && logTimer > spawnTimer)
		{
			SpawnLog(logLife, 0f);
			logTimer = 0f;
		}
	}
}
