/*
 * Pushes fog, sky and sun settings into global shader properties and trilight ambient lighting
 * every frame, in edit mode as well as in play mode. Awake registers one static Instance, Start
 * caches shader property IDs, and Update either writes the clamped inspector values through
 * DoNormalFog or, when ForceDisableFog is set from code, writes the stored defaults with the sun
 * and height fog turned off. Sun colour and direction come from SunLight.Instance, and the height
 * fog parameters come from an optional CloudFloor.
 */
using Melbetix.SuperLucky.Effects;
using Melbetix.Unity.Debug;
using UnityEngine;

namespace Melbetix.SuperLucky.PostProcess
{
	[ExecuteInEditMode]
	public class GlobalFogControl : MonoBehaviour 
	{
        [HideInInspector]
        public bool ForceDisableFog;

		public static GlobalFogControl Instance;

        [Tooltip("The color of the fog")]
        public Color FogColor;
        private Color _defaultFogColor;

        [Tooltip("The color of the sky")]
        public Color SkyColor;
        private Color _defaultSkyColor;

        [Tooltip("The color of the horizon")]
        public Color HorizonColor;
        private Color _defaultHorizonColor;

        [Tooltip("The density of the fog in the scene")]
        [Range(0.0f, 10.0f)]
        public float FogDensity = 0.1f;
        private float _defaultFogDensity = 0.1f;

        [Tooltip("The min density of the fog in the sky")]
        [Range(0.0f, 1.0f)]
        public float FogSkyDensity = 0.1f;
        private float _defaultFogSkyDensity = 0.1f;

        [Tooltip("The distance at which the fog color will become the sun color due to atmospheric scattering")]
        public float SunFade = 50.0f;
        private float _defaultSunFade = 50.0f;

        [Tooltip("the angle at which skybox fog should start ( -1 is down +1 is up )")]
        [Range(-1.0f, 1.0f)]
        public float FogSkyStart;
        private float _defaultFogSkyStart;

        [Tooltip("the angle at which skybox fog should end ( -1 is down +1 is up )")]
        [Range(-1.0f, 1.0f)]
        public float FogSkyEnd = 1.0f;
        private float _defaultFogSkyEnd = 1.0f;

        [Tooltip("the amount of glow the sun disc has in the sky")]
        [Range(0.0f, 1.0f)]
        public float SkySunGlow = 1.0f;
        private float _defaultSkySunGlow = 1.0f;

        [Tooltip("the actual sun disc brightness")]
        [Range(0.0f, 1.0f)]
        public float SkySunDisc = 1.0f;

        [Tooltip("how much influence the sun color has on the fog color")]
        [Range(0.0f, 1.0f)]
        public float SunFogInfluence = 1.0f;
        private float _defaultSunFogInfluence = 1.0f;

        public bool UseHeightFog = false;

        [Tooltip("The falloff of the height fog")]
        public float HeightFogFalloff = 5.0f;
        private float _defaultHeightFogFalloff = 5.0f;

		[Header("These values will be filled in if there is a Cloud Floor object specified")]
		public float HeightFogStart = 5.0f;
        private float _defaultHeightFogStart = 5.0f;
        
		public float HeightFogDisplace = 5.0f;
        public Vector3 HeightFogTiling1 = new Vector3(1.0f, 1.0f, 1.0f);
        public Vector3 HeightFogTiling2 = new Vector3(0.0f, 0.0f, 0.0f);
		[SerializeField] private CloudFloor _cloudFloor;
    
		[Header("The main directional light in the scene, this will be automatically filled in if a Sunlight instance exists")]
        [SerializeField] private Light _sunLight;

		[Header("These values will modulate the value of the post process")]
        [SerializeField,Range(0.0f,5.0f)]	public float BloomAmount = 1.0f;
		[SerializeField,Range(0.0f,5.0f)]	public float GodRayAmount = 1.0f;

		private int _hashFogDensity;
		private int _hashFogSkyDensity;
		private int _hashFogColor;
		private int _hashSunColor;
		private int _hashSunDir;
		private int _hashSkySunGlow;
		private int _hashSkySunDisc;
		private int _hashSunFogInfluence;
		private int _hashSunFade;
		private int _hashSkyColor;
		private int _hashSkyColorHorizon;
		private int _hashFogSkyStart;
		private int _hashFogSkyEnd;
		private int _hashHeightFogStart;
		private int _hashHeightFogDisplace;
		private int _hashHeightFogTiling1;
		private int _hashHeightFogTiling2;
		private int _hashHeightFogFalloff;
		private int _hashHeightFogNoise;

		void Awake()
		{
			// A second instance logs an error and leaves the first as Instance; it is destroyed
			// only in play mode, because the component also runs in the editor.
			if(Instance != this && Instance != null)
			{
				DebugMelbetix.LogError("There is already a GlobalFogControl object in the scene");
				if(Application.isPlaying)
				{
					Destroy(this);
				}
				return;
			}
			Instance = this;
		}

        // Use this for initialization
        private void Start () 
		{
			// Property IDs are looked up once so DoNormalFog can set globals by integer ID; Start
			// runs before the first Update, so they are ready when first used.
			_hashFogDensity = Shader.PropertyToID("_FogDensity");
			_hashFogSkyDensity = Shader.PropertyToID("_FogSkyDensity");
			_hashFogColor = Shader.PropertyToID("_FogColor");
			_hashSunColor = Shader.PropertyToID("_SunColor");
			_hashSunDir = Shader.PropertyToID("_SunDir");
			_hashSkySunGlow = Shader.PropertyToID("_SkySunGlow");
			_hashSkySunDisc = Shader.PropertyToID("_SkySunDisc");
			_hashSunFogInfluence = Shader.PropertyToID("_SunFogInfluence");
			_hashSunFade = Shader.PropertyToID("_SunFade");
			_hashSkyColor = Shader.PropertyToID("_SkyColor");
			_hashSkyColorHorizon = Shader.PropertyToID("_SkyColorHorizon");
			_hashFogSkyStart = Shader.PropertyToID("_FogSkyStart"); 
			_hashFogSkyEnd = Shader.PropertyToID("_FogSkyEnd");
			_hashHeightFogStart = Shader.PropertyToID("_HeightFogStart");
			_hashHeightFogDisplace = Shader.PropertyToID("_HeightFogDisplace");
			_hashHeightFogTiling1 = Shader.PropertyToID("_HeightFogTiling1");
			_hashHeightFogTiling2 = Shader.PropertyToID("_HeightFogTiling2");
			_hashHeightFogFalloff = Shader.PropertyToID("_HeightFogFalloff");
			_hashHeightFogNoise =  Shader.PropertyToID("_HeightFogNoise");
        }
        
        // Update is called once per frame
        private void Update () 
		{
            if (ForceDisableFog)
            {
                DisableFog();
                return;
            }
            else
            {
                DoNormalFog();
            }
		}

        private void DoNormalFog()
        {
            // The sun light is looked up again every frame, so a SunLight that appears or
            // disappears is picked up without a restart.
            if (SunLight.Instance != null)
            {
                _sunLight = SunLight.Instance.Light;
            }
            else
            {
                _sunLight = null;
            }
			
			// These clamps write back into the public fields, so out-of-range values are corrected
			// in place; FogDensity takes the absolute value, so -2 becomes 2 rather than 0.
			FogDensity = Mathf.Abs(FogDensity);
			FogSkyDensity = Mathf.Clamp01(FogSkyDensity);
			SunFade = Mathf.Max(0.0f,SunFade);
			// Keeps FogSkyEnd at least 0.01 above FogSkyStart by lowering the start first: start
			// 0.5 with end 0.3 gives start min(0.29, 0.5) = 0.29, then end max(0.30, 0.3) = 0.3.
			// With the end near -1, the start can fall below the -1 slider minimum.
			FogSkyStart = Mathf.Min(FogSkyEnd - 0.01f,FogSkyStart);
			FogSkyEnd = Mathf.Max(FogSkyStart + 0.01f,FogSkyEnd);
			SkySunGlow = Mathf.Clamp01(SkySunGlow);
			SkySunDisc = Mathf.Clamp01(SkySunDisc);
			SunFogInfluence = Mathf.Clamp01(SunFogInfluence);
			HeightFogFalloff = Mathf.Max(0.1f,HeightFogFalloff);
			BloomAmount = Mathf.Clamp(BloomAmount,0.0f,5.0f);
			GodRayAmount = Mathf.Clamp(GodRayAmount,0.0f,5.0f);


			Shader.SetGlobalFloat(_hashFogDensity,FogDensity);
			Shader.SetGlobalFloat(_hashFogSkyDensity,FogSkyDensity);
			Shader.SetGlobalColor(_hashFogColor,FogColor.linear);
			// With no sun light, the sun colour and direction globals keep whatever was last set.
			if (_sunLight != null)
			{
				// Packs the linear sun colour into rgb and the light intensity into alpha.
				Shader.SetGlobalColor(_hashSunColor, new Color(_sunLight.color.linear.r, _sunLight.color.linear.g, _sunLight.color.linear.b, _sunLight.intensity));
				Shader.SetGlobalVector(_hashSunDir, _sunLight.transform.forward);
			}

			Shader.SetGlobalFloat(_hashSunFade,SunFade);
			Shader.SetGlobalColor(_hashSkyColor,SkyColor.linear);
			Shader.SetGlobalColor(_hashSkyColorHorizon,HorizonColor.linear);
			Shader.SetGlobalFloat(_hashFogSkyStart,FogSkyStart);
			Shader.SetGlobalFloat(_hashFogSkyEnd,FogSkyEnd);
			Shader.SetGlobalFloat(_hashSkySunGlow,SkySunGlow);
			Shader.SetGlobalFloat(_hashSkySunDisc,SkySunDisc);
			Shader.SetGlobalFloat(_hashSunFogInfluence,SunFogInfluence);

			if(UseHeightFog)
			{
                // One keyword of each ON/OFF pair is enabled and the other disabled, so shaders
                // built with either keyword pick the matching variant.
                Shader.EnableKeyword("HEIGHT_FOG_ON");
                Shader.DisableKeyword("HEIGHT_FOG_OFF");
				// A CloudFloor overrides the inspector start, displacement and tiling each frame
				// and turns _HeightFogNoise on; without one, the inspector values are used and
				// noise is 0.
				if(_cloudFloor != null)
				{
					HeightFogStart = _cloudFloor.GetHeight();
					HeightFogDisplace = _cloudFloor.GetDisplacement();
					HeightFogTiling1 = _cloudFloor.GetTiling1();
					HeightFogTiling2 = _cloudFloor.GetTiling2();

					Shader.SetGlobalInt(_hashHeightFogNoise, 1);
				}
				else
				{
					Shader.SetGlobalInt(_hashHeightFogNoise, 0);
				}

				Shader.SetGlobalFloat(_hashHeightFogStart,HeightFogStart);
				Shader.SetGlobalFloat(_hashHeightFogDisplace,HeightFogDisplace);
				Shader.SetGlobalVector(_hashHeightFogTiling1,HeightFogTiling1);
				Shader.SetGlobalVector(_hashHeightFogTiling2,HeightFogTiling2);
				Shader.SetGlobalFloat(_hashHeightFogFalloff,HeightFogFalloff);
			}
			else
			{
				Shader.EnableKeyword("HEIGHT_FOG_OFF");
				Shader.DisableKeyword("HEIGHT_FOG_ON");
            }
			// Ambient light is forced to trilight every frame from the sky and horizon colours, so
			// scene lighting follows the fog palette.
			RenderSettings.ambientMode = UnityEngine.Rendering.AmbientMode.Trilight;
			RenderSettings.ambientSkyColor = Desaturate(SkyColor, 0.5f); /*Desaturate by 0.5 is just to reduce the amount of blown out colors*/
			RenderSettings.ambientEquatorColor = Desaturate(HorizonColor, 0.5f);
			// Ground ambient mixes the undesaturated colours: sky (0.5, 0.7, 1) and horizon (1,
			// 0.8, 0.6) give (0.45, 0.45, 0.48).
			RenderSettings.ambientGroundColor = (SkyColor + HorizonColor) * 0.3f; 
		}

        /// <summary>
        /// Raises each rgb channel to the power saturation and rescales to the original rgb length,
        /// pulling the channels together while keeping the overall magnitude; alpha is untouched.
        /// For (1, 0.25, 0) with 0.5, the length is 1.031 and the roots (1, 0.5, 0) have length
        /// 1.118, so scaling by 0.922 gives (0.922, 0.461, 0), and the red-to-green ratio drops
        /// from 4 to 2.
        /// </summary>
        private Color Desaturate(Color color, float saturation)
        {
            var hsv = new Vector3(color.r, color.g, color.b);
            var originalMag = hsv.magnitude;
            // Black would make the rescale divide by zero, so it is returned unchanged.
            if (originalMag == 0.0f)
            {
                return color;
            }
            
            hsv.x = Mathf.Pow(hsv.x, saturation);
            hsv.y = Mathf.Pow(hsv.y, saturation);
            hsv.z = Mathf.Pow(hsv.z, saturation);
            hsv *= originalMag / hsv.magnitude;

            color.r = hsv.x;
            color.g = hsv.y;
            color.b = hsv.z;

            return color;
        }

        /// <summary>
        /// restore the defaults
        /// </summary>
        private void DisableFog()
        {
            // Sets the same globals by name rather than by cached ID from the _default fields. It
            // blanks the sun with a black colour and zero glow, disc and influence, and sets both
            // height fog keyword pairs to OFF. The RenderSettings ambient values from the last
            // DoNormalFog are left as they were.
            Shader.SetGlobalFloat("_FogDensity", _defaultFogDensity);
            Shader.SetGlobalFloat("_FogSkyDensity", _defaultFogSkyDensity);
            Shader.SetGlobalColor("_FogColor", _defaultFogColor.linear);
            Shader.SetGlobalColor("_SunColor", Color.black);
            Shader.SetGlobalVector("_SunDir", Vector3.one);
            Shader.SetGlobalFloat("_SkySunGlow", 0);
            Shader.SetGlobalFloat("_SkySunDisc", 0);
            Shader.SetGlobalFloat("_SunFogInfluence", 0);
            Shader.SetGlobalFloat("_SunFade", _defaultSunFade);
            Shader.SetGlobalColor("_SkyColor", _defaultSkyColor.linear);
            Shader.SetGlobalColor("_SkyColorHorizon", _defaultHorizonColor.linear);
            Shader.SetGlobalFloat("_FogSkyStart", _defaultFogSkyStart);
            Shader.SetGlobalFloat("_FogSkyEnd", _defaultFogSkyEnd);
            Shader.EnableKeyword("HEIGHT_FOG_OFF");
            Shader.DisableKeyword("HEIGHT_FOG_ON");
            Shader.EnableKeyword("UPPER_HEIGHT_FOG_OFF");
            Shader.DisableKeyword("UPPER_HEIGHT_FOG_ON");
            Shader.SetGlobalVector("_FogViewDir", Vector4.zero);

        }
	}
}
