using UnityEngine;
using System;
using System.Collections.Generic;

namespace Melbetix.Unity.Utility
{
	[Serializable]
	public class GraphicsSettings : IEquatable<GraphicsSettings>
	{
		public enum TextureQuality
		{
			VeryHigh, High, Medium, Low
		}

		public enum EffectQuality
		{
			Low, Medium, High
		}

		public enum SSAOQuality
		{
			Off, Low, Medium, High
		}

		public enum EShadowCascades
		{
			Zero, Two, Four
		}

		public enum TargetVSyncFPS
		{
			Unlocked, SixtyHz, ThirtyHz
		}

		public enum TargetPhysicsStep
		{
			SixtyHz, ThirtyHz, FifteenHz
		}

		public enum FullScreen
		{
			On, Off
		}

		public enum EBundleVariant
		{
			UHD, HD
		}

		public enum Preset
		{
			graphics_low, graphics_medium, graphics_high, graphics_ultra, graphics_custom
		}

		[Serializable]
		public struct SResolution : IEquatable<SResolution>
		{
			public int Width;
			public int Height;

			public SResolution(SResolution src)
			{
				this.Width = src.Width;
				this.Height = src.Height;
			}
			public SResolution(int width, int height)
			{
				Width = width;
				Height = height;
			}
			public SResolution(Resolution resolution) 
			{
				Width = resolution.width;
				Height = resolution.height;
			}

			public bool Equals(SResolution other)
			{
				return Width == other.Width && Height == other.Height;
			}

			public override bool Equals(object obj)
			{
				if (ReferenceEquals(null, obj))
				{
					return false;
				}
				return obj is SResolution && Equals((SResolution)obj);
			}

			public static bool operator ==(SResolution left, SResolution right)
			{
				return left.Equals(right);
			}

			public static bool operator !=(SResolution left, SResolution right)
			{
				return !(left == right);
			}

			public override int GetHashCode()
			{
				return Width.GetHashCode() ^ Height.GetHashCode();
			}
		}

		private static readonly string RenderSettingsFile = "renderer.json";

		public static GraphicsSettings Instance;

		public delegate void OnGraphicsSettingsAppliedDelegate();
		public static OnGraphicsSettingsAppliedDelegate OnGraphicsSettingsApplied;

		private static readonly SResolution skDefaultResolution = new SResolution(1920, 1080);

		private static readonly SResolution skLowPresetResolution = new SResolution(1280, 720);
		private static readonly SResolution skMediumPresetResolution = new SResolution(1920, 1080);
		private static readonly SResolution skHighPresetResolution = new SResolution(2560, 1440);
		private static readonly SResolution skUltraPresetResolution = new SResolution(3840, 2160);

		private static readonly Dictionary<EffectQuality, int> skEffectQualityMap = new Dictionary<EffectQuality, int>()
		{
			{EffectQuality.Low, 2048},
			{EffectQuality.Medium, 4096},
			{EffectQuality.High, 6144},
		};
		private static readonly Dictionary<EffectQuality, int> skMaxParticleMap = new Dictionary<EffectQuality, int>()
		{
			{EffectQuality.Low, 2},
			{EffectQuality.Medium, 20},
			{EffectQuality.High, 50},
		};
		private static readonly Dictionary<EShadowCascades, int> skShadowCascadesMap = new Dictionary<EShadowCascades, int>()
		{
			{EShadowCascades.Zero, 0},
			{EShadowCascades.Two, 2},
			{EShadowCascades.Four, 4},
		};
		private static readonly Dictionary<TargetVSyncFPS, int> skTargetVSyncFPSMap = new Dictionary<TargetVSyncFPS, int>()
		{
			{TargetVSyncFPS.Unlocked, 0},
			{TargetVSyncFPS.ThirtyHz, 30},
			{TargetVSyncFPS.SixtyHz, 60},
		};
		private static readonly Dictionary<FullScreen, bool> skFullScreenMap = new Dictionary<FullScreen, bool>()
		{
			{FullScreen.On, true},
			{FullScreen.Off, false},
		};
		private static readonly Dictionary<TextureQuality, int> skTextureQualityMap = new Dictionary<TextureQuality, int>()
		{
			{TextureQuality.VeryHigh, 0},
			{TextureQuality.High, 1},
			{TextureQuality.Medium, 2},
			{TextureQuality.Low, 3},
		};

		private const int skOneGB = 1024 - 100;
		private const int skTwoGB = 2048 - 100;
		private const int skFourGB = 4096 - 100;

		private struct SAMDCardPreset
		{
			public Preset Preset;
			public string Models;

			public SAMDCardPreset(Preset preset, string models)
			{ 
				Preset = preset;
				Models = models;
			}
		}

		private struct SNVIDIACardPreset
		{
			public string Model;
			public string Submodel;
			public Preset Preset;

			public static SNVIDIACardPreset GTX(string model, Preset preset)
			{
				return new SNVIDIACardPreset () 
				{
					Model = model, Submodel = null, Preset = preset
				};
			}

			public static SNVIDIACardPreset GTX(string model, string subModel, Preset preset)
			{
				return new SNVIDIACardPreset () 
				{
					Model = model, Submodel = subModel, Preset = preset
				};
			}
		}

		private static int[] skDecentIntelCards = new int[] {0x0D22, 0x0D26, 0x0D2a, 0x0D2B, 0x0D2E};

		private static readonly SAMDCardPreset[] skAMDPresets = new SAMDCardPreset[] {
			new SAMDCardPreset(
				Preset.graphics_ultra,
				"AMD Radeon (TM) R9 Fury Series\r\nASUS R9 295X2 Series\r\nRadeon Vega Frontier Edition\r\nRadeon RX Vega\r\nAMD Radeon(TM) Pro Duo\r\nRadeon (TM) Pro Duo"
			),

			new SAMDCardPreset(
				Preset.graphics_high,
				"Radeon (TM) RX 470 Graphics\r\nRadeon (TM) RX 480 Graphics\r\nAMD Radeon (TM) R9 390 Series\r\nAMD Radeon (TM) R9 390X\r\nAMD Radeon (TM) R9 380 Series\r\nAMD Radeon R9 290\r\nAMD Radeon R9 290X\r\nAMD Radeon R9 285\r\nAMD Radeon R9 280\r\nAMD Radeon R9 280X\r\nAMD Radeon R9 270X\r\nRadeon RX 580 Series\r\nRadeon RX 560 Series"
			),

			new SAMDCardPreset(
				Preset.graphics_medium,
				"AMD Radeon HD 7900 Series\r\nASUS R9 280 Series\r\nRadeon(TM) RX 460 Graphics\r\nAMD Radeon R9 270 1024SP\r\nAMD Radeon (TM) R7 370 Series\r\nAMD Radeon HD 7800 Series\r\nAMD Radeon R9 200 Series"
			)
		};

		private static readonly SNVIDIACardPreset[] skNVIDIAPresets = new SNVIDIACardPreset[] {
			SNVIDIACardPreset.GTX("TITAN", "Black", Preset.graphics_ultra),
			SNVIDIACardPreset.GTX("TITAN", "X", Preset.graphics_ultra),
			SNVIDIACardPreset.GTX("TITAN", "Z", Preset.graphics_ultra),
			SNVIDIACardPreset.GTX("690", Preset.graphics_ultra),
			SNVIDIACardPreset.GTX("1060", Preset.graphics_ultra),
			SNVIDIACardPreset.GTX("1070", Preset.graphics_ultra),
			SNVIDIACardPreset.GTX("1080", Preset.graphics_ultra),
			SNVIDIACardPreset.GTX("1080", "Ti", Preset.graphics_ultra),

			SNVIDIACardPreset.GTX("TITAN", Preset.graphics_high),
			SNVIDIACardPreset.GTX("1050", "Ti", Preset.graphics_high),
			SNVIDIACardPreset.GTX("1050", Preset.graphics_high),
			SNVIDIACardPreset.GTX("980", Preset.graphics_high),
			SNVIDIACardPreset.GTX("970", Preset.graphics_high),
			SNVIDIACardPreset.GTX("780", Preset.graphics_high),

			SNVIDIACardPreset.GTX("590", Preset.graphics_medium),
			SNVIDIACardPreset.GTX("680", Preset.graphics_medium),
			SNVIDIACardPreset.GTX("770", Preset.graphics_medium),
			SNVIDIACardPreset.GTX("580", Preset.graphics_medium),
			SNVIDIACardPreset.GTX("670", Preset.graphics_medium),
			SNVIDIACardPreset.GTX("960", Preset.graphics_medium),
			SNVIDIACardPreset.GTX("760", Preset.graphics_medium),
			SNVIDIACardPreset.GTX("660", "Ti", Preset.graphics_medium),
			SNVIDIACardPreset.GTX("950", Preset.graphics_medium),
			SNVIDIACardPreset.GTX("980M", Preset.graphics_medium),
		};

		private static readonly SNVIDIACardPreset[] skNVIDIAPresetsSpecial = new SNVIDIACardPreset[] {
			SNVIDIACardPreset.GTX("TITAN", "Xp", Preset.graphics_ultra),
			SNVIDIACardPreset.GTX("TITAN", "V", Preset.graphics_ultra),
			SNVIDIACardPreset.GTX("TITAN", "X", Preset.graphics_ultra),
			SNVIDIACardPreset.GTX("Quadro", "M4000", Preset.graphics_ultra),
		};

		//render settings
		public float Gamma;
		public SResolution Resolution;
		public FullScreen FullScreenSetting;
		public AnisotropicFiltering AnisotropicTextureFiltering;
		public bool SoftParticlesEnabled;
		public TextureQuality TextureQualitySetting;
		public TargetVSyncFPS TargetVSyncFPSSetting;
		public TargetPhysicsStep TargetPhysicsStepSetting;
		public bool VSyncEnabled;
		public int Antialiasing;
		public EffectQuality EffectQualitySetting;
		public ShadowQuality Shadows;
		public ShadowResolution ShadowResolution;
		public SSAOQuality AmbientOcclusionQuality;
		public EShadowCascades ShadowCascades;
		public Preset CurrentPreset;
		public EBundleVariant BundleVariant;

		private GraphicsSettings()
		{
			SetToDefault(false);
		}

		private GraphicsSettings(Preset preset)
		{
			SetPreset(preset);
		}

		public GraphicsSettings(Preset preset, bool includeAllSettings)
		{
			SetPreset(preset, includeAllSettings);
		}

		public string Serialize()
		{
			return JsonUtility.ToJson(this);
		}

		public static void Deserialize(string jSon, GraphicsSettings settings)
		{
			JsonUtility.FromJsonOverwrite(jSon, settings);
		}

		public override bool Equals(object other)
		{
			return other is GraphicsSettings && Equals((GraphicsSettings)other);
		}

		public bool Equals(GraphicsSettings other)
		{
			return other != null
				&& this.Gamma == other.Gamma
				&& this.Resolution == other.Resolution
				&& this.FullScreenSetting == other.FullScreenSetting
				&& this.AnisotropicTextureFiltering == other.AnisotropicTextureFiltering
				&& this.SoftParticlesEnabled == other.SoftParticlesEnabled
				&& this.TextureQualitySetting == other.TextureQualitySetting
				&& this.TargetVSyncFPSSetting == other.TargetVSyncFPSSetting
				&& this.TargetPhysicsStepSetting == other.TargetPhysicsStepSetting
				&& this.VSyncEnabled == other.VSyncEnabled
				&& this.Antialiasing == other.Antialiasing
				&& this.EffectQualitySetting == other.EffectQualitySetting
				&& this.Shadows == other.Shadows
				&& this.ShadowResolution == other.ShadowResolution
				&& this.AmbientOcclusionQuality == other.AmbientOcclusionQuality
				&& this.ShadowCascades == other.ShadowCascades
				&& this.BundleVariant == other.BundleVariant;
		}

		public bool Copy(GraphicsSettings other)
		{
			if(other == null)
			{
				return false;
			}

			Gamma = other.Gamma;
			Resolution = other.Resolution;
			FullScreenSetting = other.FullScreenSetting;
			AnisotropicTextureFiltering = other.AnisotropicTextureFiltering;
			SoftParticlesEnabled = other.SoftParticlesEnabled;
			TextureQualitySetting = other.TextureQualitySetting;
			TargetVSyncFPSSetting = other.TargetVSyncFPSSetting;
			TargetPhysicsStepSetting = other.TargetPhysicsStepSetting;
			Antialiasing = other.Antialiasing;
			EffectQualitySetting = other.EffectQualitySetting;
			Shadows = other.Shadows;
			ShadowResolution = other.ShadowResolution;
			AmbientOcclusionQuality = other.AmbientOcclusionQuality;
			ShadowCascades = other.ShadowCascades;
			BundleVariant = other.BundleVariant;
			return true;
		}

		public void CopyInstantSettings(GraphicsSettings pendingSettings)
		{
			if(pendingSettings != null)
			{
				Gamma = pendingSettings.Gamma;
				AnisotropicTextureFiltering = pendingSettings.AnisotropicTextureFiltering;
				SoftParticlesEnabled = pendingSettings.SoftParticlesEnabled;
				Antialiasing = pendingSettings.Antialiasing;
				EffectQualitySetting = pendingSettings.EffectQualitySetting;
				Shadows = pendingSettings.Shadows;
				ShadowResolution = pendingSettings.ShadowResolution;
				AmbientOcclusionQuality = pendingSettings.AmbientOcclusionQuality;
				ShadowCascades = pendingSettings.ShadowCascades;
				BundleVariant = pendingSettings.BundleVariant;
			}
		}

		public bool PresetEquals(GraphicsSettings other)
		{
			return other != null
				&& this.AnisotropicTextureFiltering == other.AnisotropicTextureFiltering
				&& this.SoftParticlesEnabled == other.SoftParticlesEnabled
				&& this.TargetPhysicsStepSetting == other.TargetPhysicsStepSetting
				&& this.Antialiasing == other.Antialiasing
				&& this.ShadowResolution == other.ShadowResolution
				&& this.AmbientOcclusionQuality == other.AmbientOcclusionQuality
				&& this.ShadowCascades == other.ShadowCascades
				&& this.BundleVariant == other.BundleVariant;
		}

		public override int GetHashCode()
		{
			return Gamma.GetHashCode()
				^ this.Resolution.GetHashCode()
				^ this.FullScreenSetting.GetHashCode()
				^ this.AnisotropicTextureFiltering.GetHashCode()
				^ SoftParticlesEnabled.GetHashCode()
				^ this.TextureQualitySetting.GetHashCode()
				^ this.TargetVSyncFPSSetting.GetHashCode()
				^ this.TargetPhysicsStepSetting.GetHashCode()
				^ Antialiasing.GetHashCode()
				^ EffectQualitySetting.GetHashCode()
				^ Shadows.GetHashCode()
				^ this.ShadowResolution.GetHashCode()
				^ this.AmbientOcclusionQuality.GetHashCode()
				^ this.ShadowCascades.GetHashCode()
				^ BundleVariant.GetHashCode();
		}

		public void SetPreset(Preset preset, bool includeAllSettings = false)
		{
			switch(preset)
			{ 
				case Preset.graphics_low:
				default:
					AnisotropicTextureFiltering = AnisotropicFiltering.Disable;
					SoftParticlesEnabled = false;
					Antialiasing = 0;
					EffectQualitySetting = EffectQuality.Low;
					Shadows = ShadowQuality.Disable;
					ShadowResolution = ShadowResolution.Low;
					AmbientOcclusionQuality = SSAOQuality.Off;
					ShadowCascades = EShadowCascades.Two;
				break;

				case Preset.graphics_medium:
					AnisotropicTextureFiltering = AnisotropicFiltering.Enable;
					SoftParticlesEnabled = false;
					Antialiasing = 2;
					EffectQualitySetting = EffectQuality.Medium;
					Shadows = ShadowQuality.HardOnly;
					ShadowResolution = ShadowResolution.Medium;
					AmbientOcclusionQuality = SSAOQuality.Off;
					ShadowCascades = EShadowCascades.Two;
				break;

				case Preset.graphics_high:
					AnisotropicTextureFiltering = AnisotropicFiltering.Enable;
					SoftParticlesEnabled = true;
					Antialiasing = 4;
					EffectQualitySetting = EffectQuality.High;
					Shadows = ShadowQuality.All;
					ShadowResolution = ShadowResolution.High;
					AmbientOcclusionQuality = SSAOQuality.Off;
					ShadowCascades = EShadowCascades.Four;
				break;

				case Preset.graphics_ultra:
					AnisotropicTextureFiltering = AnisotropicFiltering.ForceEnable;
					SoftParticlesEnabled = true;
					Antialiasing = 8;
					EffectQualitySetting = EffectQuality.High;
					Shadows = ShadowQuality.All;
					ShadowResolution = ShadowResolution.VeryHigh;
					AmbientOcclusionQuality = SSAOQuality.Off;
					ShadowCascades = EShadowCascades.Four;
				break;

				case Preset.graphics_custom:
				break;
			}

			if(includeAllSettings)
			{ 
				switch(preset)
				{
					case Preset.graphics_low:
						Resolution = FindNearestValidResolution(skLowPresetResolution);
					break;

					case Preset.graphics_medium:
						Resolution = FindNearestValidResolution(skMediumPresetResolution);
					break;

					case Preset.graphics_high:
						Resolution = FindNearestValidResolution(skHighPresetResolution);
					break;

					case Preset.graphics_ultra:
						Resolution = FindNearestValidResolution(skUltraPresetResolution);
					break;
				}
					
				TextureQualitySetting = GetTextureQualityForEffectiveGraphicsMemory();			
				TargetVSyncFPSSetting = TargetVSyncFPS.SixtyHz;
				TargetPhysicsStepSetting = TargetPhysicsStep.SixtyHz;
			}

			CurrentPreset = preset;
		}

		public Preset MatchToPreset()
		{
			GraphicsSettings lowPreset = new GraphicsSettings(Preset.graphics_low);
			GraphicsSettings mediumPreset = new GraphicsSettings(Preset.graphics_medium);
			GraphicsSettings highPreset = new GraphicsSettings(Preset.graphics_high);
			GraphicsSettings ultraPreset = new GraphicsSettings(Preset.graphics_ultra);

			if(PresetEquals (lowPreset))
			{
				return Preset.graphics_low;
			}
			else if(PresetEquals (mediumPreset))
			{
				return Preset.graphics_medium;
			}
			else if(PresetEquals (highPreset))
			{
				return Preset.graphics_high;
			}
			else if(PresetEquals (ultraPreset))
			{
				return Preset.graphics_ultra;
			}

			return Preset.graphics_custom;
		}

		public static void GetSupportedResolutionList(IList<SResolution> outResolutionList, bool isFullscreen)
		{
			if (outResolutionList != null)
			{
				Resolution[] resolutionList = isFullscreen ? Screen.resolutions : Screen.resolutions;
				foreach(var resolution in resolutionList)
				{
					SResolution sResolution = new SResolution(resolution);
					if(!outResolutionList.Contains(sResolution))
					{
						outResolutionList.Add(sResolution);
					}
				}
			}
		}

		private static void SetResolution(SResolution resolution, bool fullScreen)
		{
			if(resolution.Width <= 0 || resolution.Height <= 0)
			{
				//just maintain current screen width when no viable default resolution exists.
				if(fullScreen)
				{
					Screen.SetResolution (Screen.currentResolution.width, Screen.currentResolution.height, true, Screen.currentResolution.refreshRate);
				}
				else
				{
					Screen.SetResolution (Screen.width, Screen.height, false, Screen.currentResolution.refreshRate);
				}

			}
			else
			{
				Screen.SetResolution (resolution.Width, resolution.Height, fullScreen, Screen.currentResolution.refreshRate);
			}
		}

		public void ApplyAllSettings(bool setResolution = true)
		{
			int qualityLevel = 3 - ((int)CurrentPreset);
			QualitySettings.SetQualityLevel (qualityLevel);

			QualitySettings.anisotropicFiltering = AnisotropicTextureFiltering;
			QualitySettings.softParticles = SoftParticlesEnabled;

			int particleRaycastBudget = 0;
			if(skEffectQualityMap.TryGetValue(EffectQualitySetting, out particleRaycastBudget))
			{
				QualitySettings.particleRaycastBudget = particleRaycastBudget;
			}

			int cascades = 0;
			if(skShadowCascadesMap.TryGetValue(ShadowCascades, out cascades))
			{
				QualitySettings.shadowCascades = cascades;
			}

			QualitySettings.shadows = Shadows;
			QualitySettings.shadowResolution = ShadowResolution;

			QualitySettings.antiAliasing = Antialiasing;
			
			int masterTextureLimit = 0;
			if(!skTextureQualityMap.TryGetValue(TextureQualitySetting, out masterTextureLimit))
			{
				masterTextureLimit = 0;
			}
			QualitySettings.masterTextureLimit = masterTextureLimit;

			QualitySettings.vSyncCount = VSyncEnabled ? 1 : 0;
			
			bool fullScreen = false;
			if(!skFullScreenMap.TryGetValue(FullScreenSetting, out fullScreen))
			{
				fullScreen = false;
			}

			Screen.fullScreen = fullScreen;
			if(setResolution)
			{
				SetResolution (Resolution, fullScreen);
			}

			if(OnGraphicsSettingsApplied != null)
			{
				OnGraphicsSettingsApplied();
			}
		}

		public int GetMaxParticles()
		{
			int maxParticles = 0;
			if(skMaxParticleMap.TryGetValue(EffectQualitySetting, out maxParticles))
			{
				return maxParticles;
			}

			Debug.DebugMelbetix.LogError ("Failed to map effect quality to a max particle limit");
			return -1;
		}

		public void SetToDefault(bool setDefaultResolution)
		{
			SetPreset(Preset.graphics_medium);
			TextureQualitySetting = TextureQuality.Medium;
			FullScreenSetting = FullScreen.On;
			TargetVSyncFPSSetting = TargetVSyncFPS.SixtyHz;
			TargetPhysicsStepSetting = TargetPhysicsStep.SixtyHz;
			BundleVariant = EBundleVariant.UHD;
			Gamma = 0.0f;

			if(setDefaultResolution)
			{
				Resolution = FindNearestValidResolution(skDefaultResolution);
			}
			else
			{
				Resolution = new SResolution();//resolution will be determined by our current resolution
			}
		}

		private static bool IsIdInList(int checkId, int[] list)
		{
			foreach(int itr in list)
			{
				if(itr == checkId)
				{
					return true;
				}
			}

			return false;
		}

		private static int GetEffectiveGraphicsMemory()
		{
			int graphicsMemory = SystemInfo.graphicsMemorySize;
			if(SystemInfo.graphicsDeviceName.Contains("Quadro"))
			{
				graphicsMemory -= 1024;
			}

			return graphicsMemory;
		}

		private static Preset ClassifyNVIDIACard()
		{
			string[] splitName = SystemInfo.graphicsDeviceName.Split(' ');
			if(splitName.Length < 3)
			{
				return Preset.graphics_low;
			}

			if(splitName[0] == "NVIDIA")
			{
				if(splitName.Length > 3 && splitName[1] == "GeForce" && splitName[2] == "GTX")
				{
					string model = splitName[3];
					string submodel = splitName.Length > 4 ? splitName[4] : string.Empty;
					for(int i1 = 0; i1 < skNVIDIAPresets.Length; ++i1)
					{
						if(model == skNVIDIAPresets[i1].Model)
						{
							if(skNVIDIAPresets[i1].Submodel == null || submodel == skNVIDIAPresets[i1].Submodel)
							{
								return skNVIDIAPresets[i1].Preset;
							}
						}
					}

					if(model == "TITAN" && submodel != "M")
					{
						return Preset.graphics_ultra;
					}

					bool fallbackModelIsNumeric = true;
					int fallbackModelNumber = 0;
					foreach(var c in model)
					{
						if(c >= '0' && c <= '9')
						{
							fallbackModelNumber += (c - '0');
						}
						else
						{
							fallbackModelIsNumeric = false;
							break;
						}
					}

					if(fallbackModelIsNumeric)
					{
						//expecting 3 or 4 digit model, and potentially 2 character submodel.
						if(model.Length > 3)
						{
							fallbackModelNumber += 9;
						}

						if(submodel == "Ti")
						{
							fallbackModelNumber += 1;
						}

						if(fallbackModelNumber >= 16)
						{
							return Preset.graphics_ultra;
						}
						else if(fallbackModelNumber >= 15)
						{
							return Preset.graphics_high;
						}
						else if(fallbackModelNumber >= 13)
						{
							return Preset.graphics_medium;
						}
						else
						{
							return Preset.graphics_low;
						}
					}
				}
				else
				{
					string model = splitName[1];
					string submodel = splitName.Length > 2 ? splitName[2] : string.Empty;
					for(int i1 = 0; i1 < skNVIDIAPresetsSpecial.Length; ++i1)
					{
						if(model == skNVIDIAPresetsSpecial[i1].Model)
						{
							if(skNVIDIAPresetsSpecial[i1].Submodel == null || submodel == skNVIDIAPresetsSpecial[i1].Submodel)
							{
								return skNVIDIAPresetsSpecial[i1].Preset;
							}
						}
					}
				}
			}

			return Preset.graphics_low;
		}

		private static Preset ClassifyAMDCard()
		{
			string card = SystemInfo.graphicsDeviceName;
			foreach(var itr in skAMDPresets)
			{
				string[] separateModels = itr.Models.Replace("\r\n", "\n").Split('\n');//strip carriage returns off
				foreach(string model in separateModels)
				{
					if(card == model)
					{
						return itr.Preset;
					}
				}
			}

			return Preset.graphics_low;
		}

		public static Preset ClassifyGPUPreset()
		{
			int graphicsMemory = GetEffectiveGraphicsMemory();

			switch(SystemInfo.graphicsDeviceVendorID)
			{
				case 0x8086:
					if(IsIdInList(SystemInfo.graphicsDeviceID, skDecentIntelCards))
						return Preset.graphics_medium;
					else
						return Preset.graphics_low;
				case 0x1002:
					return ClassifyAMDCard();
				case 0x10DE:
					return ClassifyNVIDIACard();
				default:
					if(graphicsMemory < skTwoGB)
					{
						return Preset.graphics_low;
					}
					else if(graphicsMemory < skFourGB)
					{
						return Preset.graphics_medium;
					}
					else
					{
						return Preset.graphics_high;
					}
			}
		}

		private static TextureQuality GetTextureQualityForEffectiveGraphicsMemory()
		{
			int graphicsMemory = GetEffectiveGraphicsMemory();
			if(graphicsMemory < skOneGB)
			{
				return TextureQuality.Low;
			}
			else if(graphicsMemory < skTwoGB)
			{
				return TextureQuality.Medium;
			}
			else if(graphicsMemory < skFourGB)
			{
				return TextureQuality.High;
			}
			else
			{
				return TextureQuality.VeryHigh;
			}
		}

		public void AutoDetectSettings()
		{
			Preset gpuPreset = ClassifyGPUPreset();
			Preset preset = gpuPreset;

			#if UNITY_IOS
				preset = Preset.graphics_low;
			#endif

			SetPreset(preset, true);
		}

		private static Uri GetIniFileSaveLocation() 
		{
			var directory = Application.persistentDataPath;
			return new Uri (System.IO.Path.Combine (directory, RenderSettingsFile));
		}

		public static void Load()
		{
			GraphicsSettings settings = null;
			bool waitForPacket = false;
			try
			{
				var path = GetIniFileSaveLocation();
				if (System.IO.File.Exists(path.LocalPath))
				{
					System.IO.StreamReader reader = new System.IO.StreamReader(path.LocalPath);
					var content = reader.ReadToEnd();
					reader.Close();
					settings = (GraphicsSettings)JsonUtility.FromJson(content, typeof(GraphicsSettings));

					waitForPacket = true;
					settings.CurrentPreset = settings.MatchToPreset();
				}
				else
				{
					settings = new GraphicsSettings();
					settings.AutoDetectSettings();
				}
			}
			catch (System.Exception)
			{
				settings = new GraphicsSettings();
				settings.AutoDetectSettings();
			}

			Instance = settings;//other systems read before the main menu as it's useful to know if there was a user saved value

			if (settings != null)
			{
				settings.ApplyAllSettings();
			}

			if (!waitForPacket)
			{
				settings.Save();
			}
        }

		public void Save()
		{
			var fileData = JsonUtility.ToJson(this);

			Uri renderSettingsFilePath = GetIniFileSaveLocation ();

			System.IO.FileStream file = System.IO.File.Create(renderSettingsFilePath.LocalPath);
			var data = System.Text.Encoding.UTF8.GetBytes(fileData);
			file.Write(data, 0, data.Length);
			file.Close();
		}

		public static bool ValidateCurrentMachineMeetsMinSpec()
		{
			if(SystemInfo.supportsComputeShaders == false || SystemInfo.graphicsShaderLevel < 50)
			{
				return false;
			}

			return true;
		}

		private static SResolution FindNearestValidResolution(SResolution desiredResolution)
		{
			SResolution validResolution = new SResolution(desiredResolution);
			Resolution[] reslist = Screen.resolutions;
			foreach (Resolution itr in reslist)
			{
				//try and preserve the exact resolution if possible, else go for the larger resolutions first.
				if (itr.width <= desiredResolution.Width || validResolution.Width == 0)
				{
					if (itr.height <= desiredResolution.Height || validResolution.Height == 0)
					{
						validResolution.Width = itr.width;
						validResolution.Height = itr.height;
					}
				}
				else
				{
					break;
				}
			}

			return validResolution;
		}

		public override string ToString()
		{
			string descriptor = "GraphicsSettings: ";
			descriptor += "Resolution: " + this.Resolution.Width +"x" +this.Resolution.Height +" ";
			descriptor += "FullScreen: " + this.FullScreenSetting + " ";
			descriptor += "TargetVSyncFPS: " + this.TargetVSyncFPSSetting + " ";
			descriptor += "TargetPhysicsStep: " + this.TargetPhysicsStepSetting + " ";
			descriptor += "Antialiasing: " + this.Antialiasing + " ";
			descriptor += "AmbientOcclusionQuality: " + this.AmbientOcclusionQuality + " ";
			descriptor += "TextureQuality: " + this.TextureQualitySetting + " ";
			descriptor += "AnisotropicTextureFiltering: " + this.AnisotropicTextureFiltering + " ";
			descriptor += "Shadows: " + this.Shadows + " ";
			descriptor += "ShadowResolution: " + this.ShadowResolution + " ";
			descriptor += "ShadowCascades: " + this.ShadowCascades + " ";
			descriptor += "EffectQuality: " + this.EffectQualitySetting + " ";
			descriptor += "SoftParticlesEnabled: " + this.SoftParticlesEnabled + " ";
			return descriptor;
		}
	}
}
