/*
 * Advances a single-channel float cloud state on the GPU by ping-ponging it between two render
 * textures each frame, then draws the newest state into a color texture that every shader reads as
 * a global. Start seeds the first buffer from a start texture, Update flips direction every frame,
 * and OnDestroy releases the textures Start created.
 */
using UnityEngine;
 
namespace Melbetix.SuperLucky.PostProcess
{

    public class ProceduralClouds : MonoBehaviour
    {

        #region Properties
        [SerializeField] private RenderTexture _cloudPing;
        /// <summary>
        /// Set only when Start creates the texture, so OnDestroy destroys only textures this
        /// component allocated.
        /// </summary>
        private bool _destroyPing = false;
        [SerializeField] private RenderTexture _cloudPong;
        private bool _destroyPong = false;
        [SerializeField] private RenderTexture _cloudFinal;
        private bool _destroyFinal = false;
        [SerializeField] private Material _blitMaterial;
        [SerializeField] private Texture2D _startTex;
        /// <summary>
        /// True means Ping holds the current state and is read this frame.
        /// </summary>
        private bool _even = true;
        #endregion


        #region Unity
        void Start()
        {
            _cloudPing = new RenderTexture(512, 512, 0, RenderTextureFormat.RFloat);
            _cloudPing.wrapMode = TextureWrapMode.Repeat;
            _destroyPing = true;

            _cloudPong = new RenderTexture(512, 512, 0, RenderTextureFormat.RFloat);
            _cloudPong.wrapMode = TextureWrapMode.Repeat;
            _destroyPong = true;

            _cloudFinal = new RenderTexture(512, 512, 0, RenderTextureFormat.ARGB32);
            _cloudFinal.wrapMode = TextureWrapMode.Repeat;
            _destroyFinal = true;

            // Bound once, because later blits write into this same texture.
            Shader.SetGlobalTexture("_DynamicCloudTex", _cloudFinal);

            // Seeds Ping, which the first Update reads because _even starts true.
            Graphics.Blit(_startTex, _cloudPing);
        }

        void OnDestroy()
        {
            if (_destroyPing)
                Destroy(_cloudPing);

            if (_destroyPong)
                Destroy(_cloudPong);

            if (_destroyFinal)
                Destroy(_cloudFinal);
        }

        void Update()
        {
            if (_even)
            {
                _even = false;
                // Pass 0 steps the state from Ping into Pong, and pass 1 then draws the new Pong
                // into the final texture.
                Graphics.Blit(_cloudPing, _cloudPong, _blitMaterial, 0);
                Graphics.Blit(_cloudPong, _cloudFinal, _blitMaterial, 1);
            }
            else
            {
                _even = true;
                Graphics.Blit(_cloudPong, _cloudPing, _blitMaterial, 0);
                Graphics.Blit(_cloudPing, _cloudFinal, _blitMaterial, 1);
            }
        }
        #endregion

    }

}
