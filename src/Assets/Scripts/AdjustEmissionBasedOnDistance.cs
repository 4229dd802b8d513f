/*
 * Scales the emission rate of every ParticleSystem on this GameObject by a factor that depends on
 * the distance to the main camera. The base rates are captured in Start, and each frame the
 * current ratio picks a factor between EmissionFactorClose and EmissionFactorFar.
 */
using UnityEngine;

public class AdjustEmissionBasedOnDistance : MonoBehaviour
{
	[Range(0.0f, 1.0f)]
	public float EmissionFactorClose = 0.15f;

	[Range(0.0f, 1.0f)]
	public float EmissionFactorFar = 1.0f;

	public float CloseDistance = 10.0f;

	public float FarDistances = 25.0f;

	public float Ratio;

	private ParticleSystem[] _systems;

	private float[] _emissionRate;

	private void Start ()
	{
		this._systems = this.gameObject.GetComponents<ParticleSystem> ();
		if (this._systems == null || this._systems.Length == 0)
		{
			GameObject.Destroy (this);
		}

		this._emissionRate = new float[this._systems.Length];

		for (int i = 0; i < this._systems.Length; i++)
		{
			this._emissionRate[i] = this._systems[i].emissionRate;
		}
	}

	private void Update ()
	{
		Camera camera = Camera.main;

		if (camera == null)
		{
			return;
		}

		float dist = (this.transform.position - camera.transform.position).magnitude;
		// This maps distance to a 0..1 ratio. With the defaults (10 and 25), a distance of 17.5
		// gives 0.5, and anything nearer than 10 gives 0.
		float ratio = Mathf.Clamp01 ((dist - this.CloseDistance) / (this.FarDistances - this.CloseDistance));

		// Rates are written only when the ratio changes, and Ratio holds the last applied value.
		if (ratio != this.Ratio)
		{
			this.Ratio = ratio;
			// This is a linear blend. With the defaults, a ratio of 0.5 gives 0.5 * 0.85 + 0.15 =
			// 0.575.
			float factor = ratio * (this.EmissionFactorFar - this.EmissionFactorClose) + this.EmissionFactorClose;

			for (int i = 0; i < this._systems.Length; i++)
			{
				this._systems[i].emissionRate = this._emissionRate[i] * factor;
			}
		}
	}
}
