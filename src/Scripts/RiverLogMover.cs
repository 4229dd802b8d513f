/*
 * Moves a log forward along its local axis at moveSpeed each frame; SetupLog enables it, sets the
 * speed, and can arm a timed SelfDestruct and show spikes.
 */
using Melbetix.SuperLucky.Gameplay.Player;
using UnityEngine;

public class RiverLogMover : Element
{
	public float moveSpeed;
	public GameObject spikes;

	private void Start()
	{
	}

	private void Update()
	{
		base.transform.Translate(Vector3.forward * this.moveSpeed * Time.deltaTime);
	}

	public void SetupLog(float speed, float life, bool useSpikes)
	{
		base.enabled = true;
		this.moveSpeed = speed;
		// Spikes are turned on only inside this branch, so a log with life of zero or less never
		// shows spikes, even if useSpikes is true.
		if (life > 0f)
		{
			SelfDestruct selfDestruct = base.GetComponent<SelfDestruct>();
			if (selfDestruct != null)
			{
				selfDestruct.Delay = life;
				selfDestruct.enabled = true;
			}

			if (useSpikes && spikes != null)
			{
				spikes.SetActive(true);
			}
		}
	}
}
