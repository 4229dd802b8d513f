/*
 * Keeps a top-down orthographic depth map of character shadows around the player. Start claims the
 * singleton, builds a 512² depth texture and the Hidden/CustomShadow material, and turns this
 * object's Camera into the projector. CharShadow components call DrawShadow during Update.
 * LateUpdate then hooks a command buffer onto the main camera once, snaps the projector above the
 * player, and publishes the texture, matrices and clipping values as globals. Finally it
 * re-records the buffer to draw every collected renderer into the depth map.
 */
using System.Collections.Generic;
using Melbetix.SuperLucky.Gameplay.Player;
using UnityEngine;
using UnityEngine.Rendering;

namespace Melbetix.SuperLucky.Effects
{
    using Camera = UnityEngine.Camera;
    /// <summary>
    /// Renders the registered renderers into a shadow texture from above the player, and publishes the shadow matrices to shaders
    /// </summary>
    public class CharShadowRenderer : MonoBehaviour
    {
        #region Fields & Properties
        public static CharShadowRenderer Instance;
        /// <summary>
        /// Each value is used directly as the texture's width and height in pixels.
        /// </summary>
        public enum ShadowSize{x256 = 256, x512 = 512, x1024 = 1024, x2048 = 2048, x4096 = 4096, x8192 = 8192}; // has to be a power of 2
        
        Camera     _cam; 
        Camera _projCamera;

		Shader   _shader;
		Material _material;
		RenderTexture _shadowTex;
		RenderTargetIdentifier _shadowBufferRTI;

        [SerializeField] [Range(0.0f,1.0f)] float _ambientShadowAmount = 0.5f;
        
        const float CameraProjectionSize = 2;
        ShadowSize _shadowMapSize = ShadowSize.x512;
        
        /// <summary>
        /// Running before forward opaque fills the depth map before opaque geometry is drawn in the
        /// same camera render.
        /// </summary>
        CameraEvent _queue = CameraEvent.BeforeForwardOpaque;
        CommandBuffer _renderBuffer;

        /// <summary>
        /// Filled by DrawShadow and emptied after each rebuild, so renderers must resubmit every
        /// frame.
        /// </summary>
        List<Renderer> _renderersToDraw;

        #endregion
        
        #region Lifecycle
        private void Start()
        {
            if( null == Instance )
            {
                Instance = this;
            }
            else
            {
                Destroy(this);
            }
            
            _shader = Shader.Find("Hidden/CustomShadow");
            _material = new Material(_shader);
            _material.hideFlags = HideFlags.HideAndDontSave;
            
            // Maintain a low bit depth to keep bandwidth usage low
            _shadowTex = new RenderTexture( (int)_shadowMapSize , (int)_shadowMapSize, 16, RenderTextureFormat.Depth, RenderTextureReadWrite.Linear);
            _shadowTex.useMipMap = false;
            _shadowTex.filterMode = FilterMode.Point;
            _shadowTex.Create();
            _shadowBufferRTI = new RenderTargetIdentifier(_shadowTex);
            
            _renderersToDraw = new List<Renderer>();
            
            // Needs a Camera on this object. It looks straight down, and its orthographic size of
            // 2 covers 4×4 units.
            _projCamera = GetComponent<Camera>();
            _projCamera.orthographic = true;
			_projCamera.orthographicSize = CameraProjectionSize;
			_projCamera.nearClipPlane = 1.0f;
			_projCamera.farClipPlane = 50.0f;
			_projCamera.allowMSAA = false;
			_projCamera.targetTexture = _shadowTex;
            transform.localPosition = new Vector3( 0, 25.0f, 0);
            AllocateRenderBuffer();
        }

        private void OnDisable()
        {
            // blanket the buffer so it doesn't poke out anywhere
            Matrix4x4 m = new Matrix4x4();
            // Every point with w = 1 maps to clip position (2, 2, 2), which lies outside the -1 to
            // 1 range on all axes.
            m.SetRow(0, new Vector4(0,0,0,CameraProjectionSize));
            m.SetRow(1, new Vector4(0,0,0,CameraProjectionSize));
            m.SetRow(2, new Vector4(0,0,0,CameraProjectionSize));
            m.SetRow(3, new Vector4(0,0,0,  1));
            Shader.SetGlobalMatrix("_CharShadowMatrix", m);
        }

        void AllocateRenderBuffer()
        {
            if(null == _renderBuffer)
            {
                _renderBuffer = new CommandBuffer();
                _renderBuffer.name = "ShadowDepthRenderer";
            }
        }

        void DeallocateRenderBuffer()
        {
            if(null != _renderBuffer) {
                if(null != _cam) {
                    _cam.RemoveCommandBuffer(_queue, _renderBuffer);
                }
                _renderBuffer = null;
            }
        }

        void OnDestroy()
        {
            DeallocateRenderBuffer();
        }

        /// <summary>
        /// Ignored while the component is disabled.
        /// </summary>
        public void DrawShadow( Renderer renderer )
        {
            if( enabled )
                _renderersToDraw.Add( renderer );

        }
        
        private void LateUpdate()
        {
            // The main camera is looked up once and keeps the buffer until OnDestroy removes it.
            if ( null == _cam )
            {
                _cam = Camera.main;
                _cam.AddCommandBuffer(_queue, _renderBuffer);
            }
            
            // determine the size of the minimum pixel in Unity units
            _projCamera.transform.rotation = Quaternion.Euler( new Vector3(90, 0, 0));
            // At 512 pixels over a 4-unit view this gives 128 pixels per unit, so one texel is
            // 0.0078125 units.
            float pxPerUnit = (int)_shadowMapSize / ( _projCamera.orthographicSize * 2.0f);
            float unityUnitsPerPixel = 1.0f / pxPerUnit;
            
            // the player is the center of the game so always round with reference to them
           
            //snap the camera location to the pixels of the shadow texture
            Vector3 movement = PlayerController.Instance.transform.position;
            // Snapping keeps texels on a fixed world grid: x = 1.234 becomes round(157.952) = 158
            // texels, which is 1.234375 units.
            movement.x = (Mathf.Round(movement.x * pxPerUnit )) * unityUnitsPerPixel ;
            movement.z = (Mathf.Round(movement.z * pxPerUnit )) * unityUnitsPerPixel ;
            movement.y = Mathf.Round(movement.y);

            // Sits half the far plane (25 units) above the snapped point, with the height rounded
            // to whole units.
            _projCamera.transform.position = movement + new Vector3(0, _projCamera.farClipPlane * 0.5f, 0);
            
            // camera y is down, so we need to flip the matrix
            Matrix4x4 scaleMatrix = Matrix4x4.TRS(Vector3.zero, Quaternion.Euler(new Vector3(-180 , 0, 0)), Vector3.one );
            // The 180° turn about x negates the y and z rows of the projection.
            Matrix4x4 renderMatrix = scaleMatrix * _projCamera.projectionMatrix;
            for (int i = 0; i < 4; i++)
            {
                // Each z entry becomes the average of the z and w rows, so z/w = 0.5·ndc + 0.5 and
                // depth moves from -1..1 into 0..1.
                renderMatrix[2, i] = renderMatrix[2, i] * 0.5f + renderMatrix[3, i] * 0.5f;
            }
            Shader.SetGlobalMatrix("_ShadowCameraVPMatrix", renderMatrix * _projCamera.worldToCameraMatrix );
            
            Shader.SetGlobalTexture( "_CharShadow", _shadowTex );
            Shader.SetGlobalMatrix("_CharShadowMatrix", _projCamera.projectionMatrix * _projCamera.worldToCameraMatrix );
            // With the defaults this is (1, 50, 512, 1/512).
            Shader.SetGlobalVector("_CharShadowClipping", new Vector4( _projCamera.nearClipPlane, _projCamera.farClipPlane, (float)_shadowMapSize, 1.0f / (int)_shadowMapSize ));
            Shader.SetGlobalFloat("_CharShadowAmbientAmount", _ambientShadowAmount );

            RebuildCommandBuffer();
        }

        void RebuildCommandBuffer()
        {
            _renderBuffer.Clear();
            _renderBuffer.SetRenderTarget(_shadowBufferRTI, _shadowBufferRTI);
            _renderBuffer.ClearRenderTarget(true, true, new Color(1.0f, 1.0f, 1.0f, 0.0f)); // make sure the alpha buffer is clear, otherwise you'll have artifacts

            // draw all renderers to the buffer, then clear the list
            for (int i = 0; i < _renderersToDraw.Count; i++)
            {
                Renderer r = _renderersToDraw[i];
                // Destroyed renderers compare equal to null and are skipped. Each material slot is
                // drawn as its own submesh with the one shadow material.
                if (null != r)
                {
                    for (int m = 0; m < r.materials.Length; m++)
                    {
                        _renderBuffer.DrawRenderer(r, _material, m);
                    }
                }
            }

            _renderersToDraw.Clear();
        }
        #endregion
    }
}
