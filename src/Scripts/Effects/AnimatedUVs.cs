/*
 * Scrolls a texture offset on one of the renderer's materials every frame by adding
 * uvAnimationRate times frame time. A rate of (1,0) moves the offset 0.5 along x over half a
 * second. The offset keeps growing without wrapping.
 */
using UnityEngine;

namespace Melbetix.SuperLucky.Effects
{
	public class AnimatedUVs : MonoBehaviour
	{
		public Vector2 uvAnimationRate = new Vector2(1.0f, 0.0f);
        public bool RandomDirection = true;
		public string textureName = "_MainTex";
        public int materialIndex = 0;

		Vector2 uvOffset = Vector2.zero;
        Renderer _renderer;
        Material[] _materials;
		int textureId;
		
		void Awake()
		{
            // When RandomDirection is set, both the starting offset and the rate set in the
            // inspector are replaced with random components in [0,1].
            if (RandomDirection)
            {
                uvOffset = new Vector2(Random.Range(0f, 1.0f), Random.Range(0f, 1.0f));
                uvAnimationRate = new Vector2(Random.Range(0f, 1.0f), Random.Range(0f, 1.0f));
            }
            textureId = Shader.PropertyToID(textureName);

            _renderer = GetComponent<Renderer>();

            if (_renderer != null)
            {
                // Renderer.materials returns per-renderer material instances, so the scrolling
                // affects only this object, and the array is cached once here.
                _materials = _renderer.materials;
            }
        }

		void LateUpdate()
		{
			uvOffset += ( uvAnimationRate * Time.deltaTime );

			if(_renderer != null && _renderer.enabled && _materials != null)
			{
                // materialIndex must be a valid index into the cached array. Nothing is written
                // while the renderer is disabled, but the offset keeps advancing.
                _materials[materialIndex].SetTextureOffset(textureId, uvOffset);
			}
		}
	}
}
