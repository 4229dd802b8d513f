/*
 * Scales a light's intensity down as the main camera moves away from this object, and switches the
 * light off past a cutoff distance. OnEnable finds the Light on this GameObject, stores its
 * starting intensity and registers DoFade for repeated calls through DelayedWork; OnDisable
 * invalidates that registration. Each DoFade call passes the stored intensity to
 * FadeLightIfNecessary, which multiplies it by the 0-to-1 scale from GetDistanceIntensityScale.
 */
using Melbetix.SuperLucky.Storage;
using UnityEngine;

namespace Melbetix.SuperLucky.Utilities
{
    using Camera = UnityEngine.Camera;
    public class FadeLightAtDistance : MonoBehaviour
    {
        private Light                m_light;
        /// <summary>
        /// Baseline intensity, read once when the light is first found. Each fade multiplies this
        /// value rather than the current intensity, so repeated fades don't compound.
        /// </summary>
        private float                m_initialIntensity;
        private DelayedWorkAction    m_delayedWork;
        private Camera               m_camera;
        private Transform            m_transform;

        [SerializeField]
        [Tooltip( "Fade start distance set the distance at which the light begins to fade (and enter the fade zone)" )]
        private float                _fadeStartDistance = 50.0f;

        [SerializeField]
        [Tooltip( "Fade zone size controls the distance over which the light fades.  If set to zero, the light will instantly turn off." )]
        private float                _fadeZoneSize = 10.0f;

        /// <summary>
        /// Distance is measured from this component's transform and cached camera, even when the
        /// light passed in sits elsewhere. Does nothing when the fade start distance is zero or
        /// negative.
        /// </summary>
        public void                 FadeLightIfNecessary( Light light, float initialIntensity )
        {
            if( light == null )
                return;
            if( _fadeStartDistance > 0.0f )
            {
                float distanceScale = GetDistanceIntensityScale();
                
                if( distanceScale <= 0.0f )
                {
                    light.enabled = false;
                }
                else
                {
                    if( light.enabled != true )
                        light.enabled = true;

                    light.intensity = distanceScale * initialIntensity;
                }
            }
        }

        private void                DoFade()
        {
            if( m_light != null )
                FadeLightIfNecessary( m_light, m_initialIntensity );
        }

        private void                OnEnable()
        {
            // The light is looked up only while none is cached, so re-enabling does not re-read a
            // faded intensity as the baseline.
            if( m_light == null )
            {
                m_light = GetComponent<Light>();
                if( m_light != null )
                    m_initialIntensity = m_light.intensity;
            }

            // Registers only when no job is active, so re-enabling does not stack a second
            // repeating job.
            if( m_light != null && m_delayedWork == null )
            {
                m_delayedWork = new DelayedWorkAction( this, DoFade );
                DelayedWork.AddRepeated( m_delayedWork, 20 );
            }
            // Camera.main is captured at enable time; if it is null then, the scale is 0 and the
            // light is switched off.
            m_camera = Camera.main;
            m_transform = transform;
        }

        private void                OnDisable()
        {
            if( m_delayedWork != null )
            {
                m_delayedWork.InvalidateTargetObject();
                m_delayedWork = null;
            }
        }

        private float               GetDistanceIntensityScale()
        {
            if( _fadeStartDistance <= 0.0f)
                return 1.0f;
            if( m_camera == null )
                return 0.0f;

            float cutoffDistance = _fadeStartDistance + _fadeZoneSize;
            float distanceToLight = ( m_camera.transform.position - m_transform.position ).magnitude;

            // Example with start 50 and zone 10: the cutoff is 60, so at 55 the scale is 1 - (55 -
            // 50) / 10 = 0.5, and at 60 or beyond it is 0. A zone of zero or less skips the
            // division and jumps straight from full to off.
            if( distanceToLight >= cutoffDistance )
                return 0.0f;
            else if( distanceToLight <= _fadeStartDistance || _fadeZoneSize <= 0.0f )
                return 1.0f;

            distanceToLight -= _fadeStartDistance;

            return 1.0f - distanceToLight / _fadeZoneSize;
        }
    }
}
