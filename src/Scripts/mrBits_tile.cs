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

	private void updateHealth()
	{
		if (hitPoints < maxHitPoints)
		{
			GameObject obj = hitVisuals[hitPoints];
			Renderer component = obj.GetComponent<Renderer>();
			component.enabled = false;
		}
		GameObject gameObject1 = hitVisuals[hitPoints - 1];
		Renderer component1 = gameObject1.GetComponent<Renderer>();
		component1.enabled = true;
	}

	public void damageTile()
	{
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
