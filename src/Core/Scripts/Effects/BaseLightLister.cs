/*
 * Collects the Lights that BaseLight components hand in during a frame. In LateUpdate it packs up
 * to 32 of them into global shader arrays: color with intensity, position with inverse range, and
 * spot direction with cone cosine, plus the light count and the USE_BASE_PASS_LIGHT keyword. The
 * first enabled instance becomes the static Instance, and later ones are destroyed. The list is
 * emptied after each pass, so every light has to register again each frame to stay lit. Disabling
 * the lister turns the keyword off.
 */
using System.Collections.Generic;
using UnityEngine;

namespace Melbetix.SuperLucky.Effects
{
    /// <summary>
    /// This script is to try and replicate point lights with cheap calculations of Diffuse and Specular, it might also be adapted to include normal maps
    /// No Support for Shadows and very limited angle support for spot lights
    /// </summary>
    [ExecuteInEditMode]
    public class BaseLightLister : MonoBehaviour
    {
        #region Fields & Props
        
        public static BaseLightLister Instance;
        
        List<Light> _lights;

        /// <summary>
        /// All three arrays always hold MAX_LIGHTS entries because each whole array is uploaded
        /// every frame.
        /// </summary>
        Vector4[] _BaseLightColor = new Vector4[ MAX_LIGHTS ];
        
        Vector4[] _BaseLightPos = new Vector4[ MAX_LIGHTS ];
        
        Vector4[] _BaseLightDir = new Vector4[ MAX_LIGHTS ];
        
        const int MAX_LIGHTS = 32;
        int _BaseLights;
        
        [SerializeField]
        private bool _enableBaseLights;
        #endregion
        
        #region Monobehaviour
        private void Start()
        {
            
        }
        
        private void OnEnable()
        {
            if( null == Instance )
            {
                Instance = this;
            }
            else
            {
                Destroy(this);
            }
		
            _lights = new List<Light>( 64 );
        }
        private void OnDisable()
        {
            if( Instance == this )
            {
                Instance = null;
            }
            Shader.DisableKeyword( "USE_BASE_PASS_LIGHT" );
            _lights.Clear();
        }

        public void AddLight( Light light )
        {
            _lights.Add( light );
        }

        private void LateUpdate()
        {
            if( _enableBaseLights )
            {
                Shader.EnableKeyword("USE_BASE_PASS_LIGHT");

                // Slots past the registered count are zeroed so that no light from an earlier
                // frame lingers; registrations beyond 32 are ignored.
                _BaseLights = 0;
                for ( int i = 0; i < MAX_LIGHTS; i++ )
                {
                    if (i < _lights.Count)
                    {
                        _BaseLightColor[i] = new Vector4(_lights[i].color.r, _lights[i].color.g, _lights[i].color.b, _lights[i].intensity);
                        // w holds the inverse range: a range of 10 gives 0.1.
                        _BaseLightPos[i] = new Vector4(_lights[i].transform.position.x, _lights[i].transform.position.y, _lights[i].transform.position.z, 1.0f / _lights[i].range);

                        if (_lights[i].type == LightType.Spot)
                        {
                            // w holds the cosine of half the spot angle, so a 60° spot gives cos
                            // 30° ≈ 0.866; other light types get a zero direction.
                            float cosOuterCone = Mathf.Cos(_lights[i].spotAngle * 0.5f * Mathf.Deg2Rad);
                            _BaseLightDir[i] = new Vector4(_lights[i].transform.forward.x, _lights[i].transform.forward.y, _lights[i].transform.forward.z, cosOuterCone);
                        }
                        else
                        {
                            _BaseLightDir[i] = Vector4.zero;
                        }
                        
                        _BaseLights++;
                    }
                    else
                    {
                        _BaseLightColor[i] = Vector4.zero;
                        _BaseLightPos[i] = Vector4.zero;
                        _BaseLightDir[i] = Vector4.zero;
                    }
                }
            
                Shader.SetGlobalVectorArray( "_BaseLightColor", _BaseLightColor );
                Shader.SetGlobalVectorArray( "_BaseLightPos", _BaseLightPos );
                Shader.SetGlobalVectorArray( "_BaseLightDir", _BaseLightDir ); 
                Shader.SetGlobalInt( "_BaseLights", _BaseLights );
            }
            else
            {
                Shader.DisableKeyword("USE_BASE_PASS_LIGHT");
            }
            
            _lights.Clear();
        }

        #endregion
        
    }
}
