/*
 * Builds a tiling 3D Worley noise volume and publishes it to all shaders as the global texture
 * _WorleyNoiseTex. At Start an empty _worleyNoiseBuffer is filled from the Resources asset, and
 * Update then re-binds the global each frame, preferring the Texture3D over the compute
 * RenderTexture when both exist. Ticking _generateNewNoise makes the next Update run
 * GenerateNoise, which takes either the GPU path (a compute kernel writing into a random-write 3D
 * RenderTexture) or the CPU path (worley3d sampled per texel into a Texture3D). Both paths call
 * ResetTexture first, which frees the old textures and allocates the one that path writes into.
 */
using Melbetix.Unity.Debug;
using UnityEngine;

namespace Melbetix.SuperLucky.Effects
{
    using Debug = UnityEngine.Debug;
    /// <summary>
    /// Creates a global set of shader values for floating clouds, and a worley noise texture for displacment
    /// </summary>
    [ExecuteInEditMode]
    public class CloudDisplacement : MonoBehaviour
    {
        /// <summary>
        /// CPU-side volume; while it exists, Update binds it in preference to the compute texture.
        /// </summary>
        [SerializeField]
        Texture3D _worleyNoiseBuffer;

        /// <summary>
        /// Edge length of the cubic volume in texels, so the CPU path fills _worleyTexSize cubed
        /// texels (64 gives 262,144).
        /// </summary>
        [SerializeField] int _worleyTexSize = 64;
        /// <summary>
        /// Feature cells per axis; noise3d wraps cell coordinates by this count, so the pattern
        /// repeats exactly once across each texture edge.
        /// </summary>
        [SerializeField] 
        int _numCells = 6;
        [SerializeField] bool _saveTexture = false;
        /// <summary>
        /// One-shot inspector switch: Update clears it before regenerating, so each tick produces
        /// one regeneration.
        /// </summary>
        [SerializeField] bool _generateNewNoise = false;

        public bool UseComputeShader
        {
            get
            {
                return _useComputeShader;
            }
        }

        [SerializeField] 
        private bool _useComputeShader = true;
        [SerializeField] ComputeShader _computeShader;
        
        [SerializeField]
       RenderTexture _worleyNoiseBufferCompute;
       int _kernel;

        private void Start()
        {
            // Falls back to a Texture3D named WorelyNoise in a Resources folder; the as-cast
            // leaves the field null if no asset of that type is found.
            if( null == _worleyNoiseBuffer )
            {
                string assetpath = "Assets/SuperLucky/Art/Resources/WorelyNoise";
                Debug.Log( assetpath );
                _worleyNoiseBuffer = Resources.Load( "WorelyNoise", typeof(Texture3D)) as Texture3D;
            }
        }

        /// <summary>
        /// Waits 0.01 s of scaled time before generating when run as a coroutine.
        /// </summary>
        System.Collections.IEnumerator   DelayNoiseGeneration()
        {
            yield return new WaitForSeconds( 0.01f );
            
            GenerateNoise();
        }
        
        private void Update()
        {
            if( _generateNewNoise )
            {
                _generateNewNoise = false;
                
                GenerateNoise();
            }

            // The Texture3D wins whenever both textures exist; the compute texture is bound only
            // when there is no Texture3D.
            if( _worleyNoiseBuffer)
            {
                Shader.SetGlobalTexture("_WorleyNoiseTex", _worleyNoiseBuffer);
            }
            else if( _worleyNoiseBufferCompute )
            {
                Shader.SetGlobalTexture( "_WorleyNoiseTex", _worleyNoiseBufferCompute );
            }
        }

        void GenerateNoise()
        {
            if (UseComputeShader)
            {
                CreateWorleyNoiseCompute();
            }
            else
            {
                CreateWorleyNoise();
            }
        }
        
        #region Worley Noise Generation
        void ResetTexture()
        {
            if (_worleyNoiseBuffer)
            {
                // Destroy is only allowed in play mode, so edit mode, where this component also
                // runs, needs DestroyImmediate.
                if( Application.isPlaying )
                {
                    Destroy( _worleyNoiseBuffer );
                }
                else
                {
                    DestroyImmediate( _worleyNoiseBuffer );
                }
            }
            
            if( _worleyNoiseBufferCompute )
            {
                // Release frees the GPU memory, and nulling the field makes Update's fallback
                // check fail until a new texture is made.
                _worleyNoiseBufferCompute.Release();
                _worleyNoiseBufferCompute = null;
            }
            
            if ( UseComputeShader )
            {
                // A 3D RenderTexture needs dimension Tex3D plus volumeDepth, and enableRandomWrite
                // so the compute kernel can write texels directly.
                _worleyNoiseBufferCompute = new RenderTexture( _worleyTexSize, _worleyTexSize, 0 );
                _worleyNoiseBufferCompute.dimension = UnityEngine.Rendering.TextureDimension.Tex3D;
                _worleyNoiseBufferCompute.volumeDepth = _worleyTexSize;
                _worleyNoiseBufferCompute.format = RenderTextureFormat.ARGB2101010;
                _worleyNoiseBufferCompute.wrapMode = TextureWrapMode.Repeat;
                _worleyNoiseBufferCompute.autoGenerateMips = false;
                _worleyNoiseBufferCompute.filterMode = FilterMode.Trilinear;
                _worleyNoiseBufferCompute.enableRandomWrite = true;
                
                // Allocates the GPU resource now so it exists before SetTexture binds it to the
                // kernel.
                _worleyNoiseBufferCompute.Create();
            } 
            else
            {
                // The final true asks for a mip chain; Apply in CreateWorleyNoise fills it.
                _worleyNoiseBuffer = new Texture3D( _worleyTexSize, _worleyTexSize, _worleyTexSize, TextureFormat.ARGB32, true );
                _worleyNoiseBuffer.filterMode = FilterMode.Bilinear;
                _worleyNoiseBuffer.wrapMode = TextureWrapMode.Repeat;
            }
        }
        
       void CreateWorleyNoiseCompute()
        {
            // Returns before ResetTexture, so with no shader assigned the existing textures stay
            // as they are.
            if( !_computeShader )
            {
                Melbetix.Unity.Debug.DebugMelbetix.LogError( "No compute shader selected" );
                return;
            }
            
            ResetTexture();
            
            _kernel = _computeShader.FindKernel("CSWorleyNoise");
            _computeShader.SetVector("rtSize", new Vector3( _worleyTexSize, _worleyTexSize, _worleyTexSize ) );
            _computeShader.SetInt( "numCells", _numCells);
            _computeShader.SetTexture( _kernel, "Result", _worleyNoiseBufferCompute );
            // The thread-group counts are fixed at 8 by 8 by 8 and do not follow _worleyTexSize.
            _computeShader.Dispatch( _kernel, 8,8,8);

            Shader.SetGlobalTexture( "_WorleyNoiseTex", _worleyNoiseBufferCompute );
        }

        float noise3d(Vector3 _p)
        {
            // Wrapping makes edge cells share hashes; with 6 cells, cell -1 becomes 5 and cell 6
            // becomes 0, so the volume tiles under Repeat wrap.
            _p.x = Mathf.Repeat( _p.x, _numCells );
            _p.y = Mathf.Repeat( _p.y, _numCells );
            _p.z = Mathf.Repeat( _p.z, _numCells );
            
            // Nested sine hashes, each taken modulo 1, give a value in [0, 1) for each wrapped
            // cell.
            return Mathf.Repeat( Mathf.Sin( Mathf.Repeat( Mathf.Sin( Mathf.Repeat( Mathf.Sin(_p.x) * 4313.1333f, 1.0f ) + _p.y) * 3131.0012f, 1.0f ) +_p.z ) * 3568.1567f, 1.0f );
        }
        
        float worley3d(Vector3 _p)
        {
            // 100 is only a starting value; every one of the 27 candidates is nearer than that, so
            // it is always replaced.
            float shortestDistance = 100;
            for( int x = -1; x <= 1; x++ )
            {
                for( int y = -1; y <= 1; y++ )
                {
                    for( int z = -1; z <= 1; z++ )
                    {
                        // Visits the 3 by 3 by 3 block of cells around the sample; for _p (2.3,
                        // 0.7, 5.9) the centre cell is (2, 0, 5) and the neighbours run from (1,
                        // -1, 4) to (3, 1, 6).
                        Vector3 step = new Vector3( Mathf.Floor(_p.x), Mathf.Floor(_p.y), Mathf.Floor(_p.z) ) + new Vector3( x, y, z);

                        float random = noise3d( step );
                        
                        // The feature point sits at the cell corner plus the hash on all three
                        // axes, so it always lies on the cell's main diagonal.
                        Vector3 delta = _p - (step) - ( new Vector3( random, random, random ) );

                        float mag = delta.magnitude;

                        if( mag < shortestDistance )
                            shortestDistance = mag;
                    }
                }
            }

            // Cosine turns distance into brightness: 0 gives 1, and values fall as the sample
            // moves away from the nearest feature point.
            return Mathf.Cos( shortestDistance );
        }
        
        void CreateWorleyNoise()
        {
            int size = _worleyTexSize;
            // With size 64 and 6 cells, texel x = 63 samples 63 / 64 * 6 = 5.906, so coordinates
            // cover [0, 6) and the last texel stays short of the wrap.
            float uvStep = 1.0f / (float)size;

            ResetTexture();

            Color[] buffer = new Color[size * size * size];
            
            int index = 0;
            Color col = Color.white;

            for( int z = 0; z < size; z++ )
            {
                for( int y = 0; y < size; y++ )
                {
                    // Index advances with x fastest, then y, then z, which is the layout
                    // Texture3D.SetPixels reads.
                    for( int x = 0; x < size; x++, index++ )
                    {
                        
                        float value = worley3d( new Vector3(x,y,z) * uvStep * _numCells );
                        
                        col.a = value;
                        col.r = value;
                        col.g = value;
                        col.b = value;
                        
                        buffer[index] = col;
                    }
                }
            }
            
            // SetPixels only changes the CPU copy; Apply uploads it and rebuilds the mip chain.
            _worleyNoiseBuffer.SetPixels(buffer);
            _worleyNoiseBuffer.Apply();

            Shader.SetGlobalTexture("_WorleyNoiseTex", _worleyNoiseBuffer);
        }
        #endregion
    }
}
