/*
 * Feeds the attached WindZone's direction, strength and turbulence, plus two values accumulated
 * over time, to shaders as global properties every frame, in edit mode too. The first instance to
 * start becomes the static Instance, and any later one destroys its own GameObject.
 */
using UnityEngine;

namespace Melbetix.SuperLucky.Effects
{
    [RequireComponent(typeof(WindZone))]
    [ExecuteInEditMode]
    public class WindZoneShader : MonoBehaviour
    {
        public static WindZoneShader Instance;

        public WindZone ThisWindZone;
        public float WindTime;
        private Vector3 _windOffset = Vector3.zero;

        private void Start()
        {
            ThisWindZone = gameObject.GetComponent<WindZone>();
            if (Instance == null)
            {
                Instance = this;
            }
            else if (Instance != this)
            {
                DestroyImmediate(gameObject);
            }
        }

        void Update()
        {
            if (ThisWindZone == null)
            {
                return;
            }

            // Time advances scaled by wind strength: windMain 2 over 0.5 seconds adds 1.
            WindTime += Time.deltaTime * ThisWindZone.windMain;
            // Drifts along the zone's forward axis; windMain 2, turbulence 0.5 and one second add
            // 0.1 units.
            _windOffset += ThisWindZone.transform.forward * Time.deltaTime * ThisWindZone.windMain * 0.1f * ThisWindZone.windTurbulence;

            Shader.SetGlobalVector("_WindDir", ThisWindZone.transform.forward);
            Shader.SetGlobalFloat("_WindSpeed", ThisWindZone.windMain);
            Shader.SetGlobalFloat("_WindTurn", ThisWindZone.windTurbulence);
            Shader.SetGlobalFloat("_WindTime", WindTime);
            Shader.SetGlobalVector("_WindOffset", _windOffset);
        }
    }
}
