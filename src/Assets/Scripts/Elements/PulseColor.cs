/*
 * Pulses one color property of this object's material between a start and an end color along a
 * sine wave. Start copies the renderer's shared material so the pulse writes to this object's own
 * copy, then sets the start color on it. Update advances CurrentTime by TimeScalar each frame and
 * lerps between the two colors. The static SetTimeScalar helpers change the speed of the
 * PulseColor components that HelperFunctions.FindComponentsInChildren returns.
 */
using UnityEngine;
using Melbetix.Unity.Events;
using Melbetix.SuperLucky.EditorHelpers;

public class PulseColor : MonoBehaviour
{
	Material _material;

	[SerializeField]
	bool _useExistingColorInsteadOfStartColor = true;

	[SerializeField]
	string _colorProperty = "_Color";

	[SerializeField]
	Color _startColor = Color.grey;

	[SerializeField]
	Color _endColor = Color.red;

	[SerializeField]
	float _timeScalar = 4.0f;

	public float TimeScalar { get { return _timeScalar; } set { _timeScalar = value; } }
	public float CurrentTime { get; set; }

	public static void SetTimeScalar(Component comp, float scalar)
	{
		if (comp != null)
		{
			foreach (PulseColor data in HelperFunctions.FindComponentsInChildren<PulseColor>(comp))
			{
				data.TimeScalar = scalar;
			}
		}
	}

	public static void SetTimeScalar(GameObject obj, float scalar)
	{
		if (obj != null)
		{
			SetTimeScalar(obj.transform, scalar);
		}
	}

	void Update()
	{
		if (_material != null)
		{
			// Update only runs its body after Start has found a material, and it follows any
			// material assigned to the renderer later.
			if (_material != GetComponent<Renderer>().sharedMaterial)
			{
				_material = GetComponent<Renderer>().sharedMaterial;
			}

			CurrentTime += Time.deltaTime * TimeScalar;
			// The sine is shifted by minus pi/2 and mapped into 0..1, so the scalar is 0 (start
			// color) at time 0 and 1 (end color) at pi. With TimeScalar 4, a full cycle takes
			// about 1.57 seconds.
			float colorScalar = (Mathf.Sin(CurrentTime - Mathf.PI / 2) + 1.0f) / 2.0f;
			_material.SetColor(_colorProperty, Color.Lerp(_startColor, _endColor, colorScalar));
		}
	}

	void Start()
	{
		Renderer ren = this.FindComponent<Renderer>();
		if (ren != null)
		{
			_material = ren.sharedMaterial;
			if (_material != null)
			{
				ren.sharedMaterial = _material = new Material(_material);
				// With the flag set, the material's current color replaces the serialized start
				// color.
				_startColor = _useExistingColorInsteadOfStartColor ? _material.GetColor(_colorProperty) : _startColor;
				_material.SetColor(_colorProperty, _startColor);
			}
		}
	}
}
