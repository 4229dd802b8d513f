/*
 * Passes a light's color and intensity, set once, and its position, set each frame, into this
 * renderer's material property block.
 */
using UnityEngine;

namespace Melbetix.SuperLucky.Effects
{
    public class GhostShaderLight : MonoBehaviour
	{
		public Light light;

		private Color _color;
		private Renderer _renderer;
		private MaterialPropertyBlock _mpb;

		void Start()
		{
			_renderer = GetComponent<Renderer>();
			_mpb = new MaterialPropertyBlock();

			// The color is converted to linear space. Later changes to the light's color or
			// intensity are not picked up.
			_color = light.color.linear;

			_mpb.SetVector("_GhostLightColor", new Vector4(_color.r, _color.g, _color.b, light.intensity));
		}

		void LateUpdate()
		{
			_mpb.SetVector("_GhostLightPos", light.transform.position);

			_renderer.SetPropertyBlock(_mpb);
		}

	}
}
