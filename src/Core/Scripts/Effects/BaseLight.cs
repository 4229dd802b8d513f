/*
 * Registers this object's Light with the BaseLightLister singleton on every LateUpdate, in edit
 * mode as well as play mode, so the shader-side base pass can light with it. The Light is looked
 * up again if Start has not run yet.
 */
using Melbetix.Unity.Debug;
using UnityEngine;

namespace Melbetix.SuperLucky.Effects
{
    [ExecuteInEditMode]
    [RequireComponent(typeof(Light))]
    public class BaseLight : MonoBehaviour
    {
        #region Fields
        
        [SerializeField]
        Light light;
        
        [SerializeField]
        bool disableLight;
        
        #endregion

        #region Monobehaviour
        
        private void Start()
        {
            GetLight();
        }

        private void GetLight()
        {
            light = GetComponent<Light>();
        }

        /// <summary>
        /// Add the light to the BaseLightLister
        /// </summary>
        void AddLight()
        {
            if (null == light)
            {
                GetLight();
            }
            
            // Lights at 0.001 intensity or below are skipped, and nothing is registered while no
            // lister exists.
            if( null != BaseLightLister.Instance && null != light && light.intensity > 0.001f )
            {
                BaseLightLister.Instance.AddLight(light);
            }

            // Registration does not check enabled, so a light switched off here keeps feeding the
            // shader arrays every frame.
            if (disableLight)
            {
                light.enabled = false;
            }
        }

        private void LateUpdate()
        {
            AddLight();
        }
        #endregion
    }
}
