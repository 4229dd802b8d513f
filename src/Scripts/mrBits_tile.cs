/*
 * Gives a tile a small number of hit points, with one visual per point and a one-second cooldown
 * between hits. damageTile lowers the count and swaps the visuals, and the tile's GameObject is
 * destroyed at zero.
 */
using UnityEngine;

public class mrBits_tile : MonoBehaviour
{
	public int hitPoints = 2;
	public GameObject[] hitVisuals;
	private int maxHitPoints;
	private float lastHit;
	private float cooldown = 1f;

	private void Start()
	{
		maxHitPoints = hitPoints;
		updateHealth();
	}

	private void Update()
	{
	}

	/// <summary>
	/// Uses hitPoints as an index. For example, going from 2 to 1 hides hitVisuals[2]... no: it
	/// hides hitVisuals[1] and shows hitVisuals[0], so hitVisuals needs at least maxHitPoints
	/// entries.
	/// </summary>
	private void updateHealth()
	{
		if (hitPoints < maxHitPoints)
		{
			GameObject lostHitVisual = hitVisuals[hitPoints];
			Renderer lostHitRenderer = lostHitVisual.GetComponent<Renderer>();
			lostHitRenderer.enabled = false;
		}
		GameObject currentHitVisual = hitVisuals[hitPoints - 1];
		Renderer currentHitRenderer = currentHitVisual.GetComponent<Renderer>();
		currentHitRenderer.enabled = true;
	}

	public void damageTile()
	{
		// lastHit starts at 0, so a hit counts only once Time.time passes 1 second. After that,
		// hits within a second of the last one are ignored.
		if (Time.time > lastHit + cooldown)
		{
			hitPoints--;
			if (hitPoints == 0)
			{
				Destroy(gameObject);
				return;
			}
			updateHealth();
			lastHit = Time.time;
		}
	}
}
