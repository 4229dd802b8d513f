/*
 * Draws an outline around renderers submitted through DrawOutline. Each LateUpdate records the
 * frame's submissions into a command buffer attached to the camera at BeforeImageEffectsOpaque.
 * That buffer clears an offscreen texture and draws each renderer into it with its own material.
 * OnRenderImage then blurs that texture vertically and horizontally with pass 0 of a hidden post
 * material, and composites it over the camera image with pass 1. The list is emptied on every
 * rebuild, so callers must resubmit each frame for an outline to persist.
 */
using UnityEngine;
using UnityEngine.Rendering;

using System.Collections.Generic;

namespace Melbetix.SuperLucky.Outline
{
    using Camera = UnityEngine.Camera;
    [RequireComponent(typeof(Camera))]
    public class OutlineRenderer : MonoBehaviour
    {
        /// <summary>
        /// The first component to reach Start becomes the shared instance; any later one destroys
        /// itself.
        /// </summary>
        public static OutlineRenderer Instance;

        private Color _colorClear = new Color(0, 0, 0, 0);
        string _renderBufferName = "OutlineRenderer";
        private CommandBuffer _renderBuffer;
        private Camera _cam;
        private RenderTexture _outlineBuffer;
        private RenderTargetIdentifier _outlineBufferRTI;
        private int _outlineBufferID;
        private Material _postMat;
        /// <summary>
        /// Filled by DrawOutline and cleared by RebuildCommandBuffer, so each submission is drawn
        /// for one rebuild only. It is created in Start, so DrawOutline calls before then would hit
        /// a null list.
        /// </summary>
        private List<OutlineObject> _outlinesToDraw;

        // Just before drawing transparent
        CameraEvent _queue = CameraEvent.BeforeImageEffectsOpaque;
        /// <summary>
        /// On the first rendered image the buffer is recreated at the real source size, which can
        /// differ from the camera pixel size used in OnEnable.
        /// </summary>
        bool _firstFrame = true;

        public class OutlineObject
        {
            public Renderer _Renderer;
            public Material _Material;
        }

        // Use this for initialization
        void Start()
        {
            if (Instance == null) Instance = this;
            else Destroy(this);

            _outlinesToDraw = new List<OutlineObject>();

            _postMat = new Material(Shader.Find("Hidden/Outline/Post"));
            _postMat.hideFlags = HideFlags.HideAndDontSave;
        }

        /// <summary>
        /// OnEnable runs before Start, so the command buffer and texture already exist by the first
        /// LateUpdate. Disabling and re-enabling rebuilds both.
        /// </summary>
        void OnEnable()
        {
            _renderBuffer = new CommandBuffer();
            _renderBuffer.name = _renderBufferName;

            _cam = GetComponent<Camera>();
            _cam.AddCommandBuffer(_queue, _renderBuffer);

            CreateBuffer(_cam.pixelWidth, _cam.pixelHeight);
        }

        /// <summary>
        /// Any previous texture is released before a new one is allocated. The 24-bit depth lets
        /// outlined renderers depth-test against each other, and point filtering with clamp keeps
        /// edge sampling exact.
        /// </summary>
        private void CreateBuffer(int width, int height)
        {
            if (_outlineBuffer != null)
            {
                _outlineBuffer.Release();
                _outlineBuffer = null;
            }

            _outlineBuffer = new RenderTexture(width, height, 24, RenderTextureFormat.ARGB32, RenderTextureReadWrite.Default);
            _outlineBuffer.antiAliasing = QualitySettings.antiAliasing;
            _outlineBuffer.filterMode = FilterMode.Point;
            _outlineBuffer.useMipMap = false;
            _outlineBuffer.wrapMode = TextureWrapMode.Clamp;
            _outlineBuffer.Create();

            _outlineBufferRTI = new RenderTargetIdentifier(_outlineBuffer);
        }

        /// <summary>
        /// Detaches the buffer from the camera and releases the texture so nothing keeps rendering
        /// into a freed target.
        /// </summary>
        void OnDisable()
        {
            if (_renderBuffer != null)
            {
                _cam.RemoveCommandBuffer(_queue, _renderBuffer);
                _renderBuffer = null;
            }

            if (_outlineBuffer != null)
            {
                _outlineBuffer.Release();
                _outlineBuffer = null;
            }
        }

        public void DrawOutline(OutlineObject outlineObject)
        {
            _outlinesToDraw.Add(outlineObject);
        }

        // Update is called once per frame
        void Update()
        {
        }

        void LateUpdate()
        {
            RebuildCommandBuffer();
        }

        /// <summary>
        /// The recorded commands replay on every camera render until the next rebuild.
        /// </summary>
        void RebuildCommandBuffer()
        {
            _renderBuffer.Clear();

            // Set our render target
            RenderTargetIdentifier oldRT = _outlineBufferRTI;
            _renderBuffer.SetGlobalTexture("_OutlineTex", _outlineBuffer);
            // The same identifier is passed for colour and depth, so the outline texture's own
            // depth buffer is used, not the camera's.
            _renderBuffer.SetRenderTarget(_outlineBufferRTI, oldRT);

            // Clearing depth and colour to transparent black means only this frame's outlines
            // appear.
            _renderBuffer.ClearRenderTarget(true, true, _colorClear);

            for (int i = 0; i < _outlinesToDraw.Count; i++)
            {
                OutlineObject outline = _outlinesToDraw[i];
                _renderBuffer.DrawRenderer(outline._Renderer, outline._Material);
            }

            _outlinesToDraw.Clear();
        }


        void OnRenderImage(RenderTexture source, RenderTexture destination)
        {
            if (_firstFrame)
            {
                _firstFrame = false;
                CreateBuffer(source.width, source.height);
            }

            // Packs the size and its reciprocal. For example, 1920x1080 gives (1920, 1080, 1/1920,
            // 1/1080).
            _postMat.SetVector("_ScreenSize", new Vector4(source.width, source.height, 1f / source.width, 1f / source.height));

            RenderTexture temp1 = RenderTexture.GetTemporary(source.width, source.height, 0, RenderTextureFormat.ARGB32, RenderTextureReadWrite.Default);
            RenderTexture temp2 = RenderTexture.GetTemporary(source.width, source.height, 0, RenderTextureFormat.ARGB32, RenderTextureReadWrite.Default);

            // The blur is split into two passes with the same shader pass: vertical with (0,1),
            // then horizontal on the result with (1,0).
            _postMat.SetVector("_BlurDir", new Vector4(0, 1, 0, 0));
            Graphics.Blit(_outlineBuffer, temp1, _postMat, 0);

            _postMat.SetVector("_BlurDir", new Vector4(1, 0, 0, 0));
            Graphics.Blit(temp1, temp2, _postMat, 0);

            _postMat.SetTexture("_OriginalTex", _outlineBuffer);
            _postMat.SetTexture("_OutlineBlurredTex", temp2);
            // Pass 1 receives both the unblurred and blurred outline textures and writes the
            // camera image to the destination.
            Graphics.Blit(source, destination, _postMat, 1);

            // Temporaries go back to the pool every frame, so no render textures build up.
            RenderTexture.ReleaseTemporary(temp1);
            temp1 = null;
            RenderTexture.ReleaseTemporary(temp2);
            temp2 = null;
        }
    }
}
