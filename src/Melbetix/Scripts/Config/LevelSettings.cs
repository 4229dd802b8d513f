/*
 * Per-level component that carries the level's type, camera defaults, height limits, clip planes,
 * graphics and effect choices, projectile pool sizes, input overrides and pause effect names. On
 * Awake it makes sure the game is set up, registers itself with GameConfiguration and subscribes
 * to pause changes. On destroy it unsubscribes and fires the unpause effect once.
 */
using Melbetix.SuperLucky.Camera;
using Melbetix.SuperLucky.Global;
using Melbetix.Unity.Utility;
using UnityEngine;
using Melbetix.SuperLucky;

namespace Melbetix.SuperLucky.Config
{
	using Game = global::Game;
	public class LevelSettings : MonoBehaviour
	{
		[SerializeField]
		private LevelType _levelType = LevelType.Normal;

		public FlatScreenCameraSettings DefaultFlatScreenCameraSettings;
		public VrCameraSettings DefaultVrCameraSettings;

		[Tooltip("Disables score from enemies killed when enabled.")]
		public bool DisableScoring;

		[SerializeField]
		private float _deathY = -30f;

		[SerializeField]
		private float _ceilingY = 120f;

		[SerializeField]
		private Transform _overrideTargetTransform;

		public float FarClipPlane = 250;

		public float NearClipPlane = .3f;

		[SerializeField]
		private GraphicsSettings.SSAOQuality _ssaoSetting = GraphicsSettings.SSAOQuality.High;

		[SerializeField]
		private LevelFXType _levelFxType = LevelFXType.Default;

		[SerializeField]
		private int _projectilePoolDefaultSize = 10;

		[SerializeField]
		private int _projectilPoolGrowSize = 5;

		public Vector2 XzInputAxisLock = Vector2.zero;
		public Vector2 AutomatedXzInput = Vector2.zero;

		public LevelClipPlaneType ClipPlaneType = LevelClipPlaneType.Fog;

		public bool UseXzInputAxisLock = false;
		public bool UseAutomatedXzInput = false;

		public string PlayEffectOnPause;
		public string PlayEffectOnUnpause;

		public LevelType TypeOfLevel
		{
			get { return _levelType; }
		}

		public float DeathY
		{
			get { return _deathY; }
		}

		public float CeilingY
		{
			get { return _ceilingY; }
		}

		public Transform OverrideTargetTransform
		{
			get { return _overrideTargetTransform; }
		}

		public GraphicsSettings.SSAOQuality SSAOQuality
		{
			get { return _ssaoSetting; }
		}

		public int ProjectilePoolDefaultSize
		{
			get { return _projectilePoolDefaultSize; }
		}
		
		public int ProjectilPoolGrowSize
		{
			get { return _projectilPoolGrowSize; }
		}

		public LevelFXType TypeOfLevelFX
		{
			get { return _levelFxType; }
		}

		#region ENUMS

		public enum LevelType
		{
			Normal,
			Hub,
			Runner,
			SideScrolling,
			Underwater,
			Arena,
			Boss,
			Puzzle,
			Marble
		}

		public enum LevelClipPlaneType
		{
			Fog,
			Value
		}

		public enum LevelFXType
		{
			Default,
			Tron
		}

		#endregion
		
		private void Awake()
		{
			// Setup is requested before GameConfiguration.Instance is read on the next line.
			Game.EnsureSetup();

			GameConfiguration.Instance.RegisterLevelSettings(this);

			// This is a static event, so the handler must be removed in OnDestroy. Otherwise the
			// destroyed component would keep receiving callbacks.
			GameConfiguration.OnPauseStateChanged += OnPauseStateChanged;
		}

		private void OnDestroy()
		{
			GameConfiguration.OnPauseStateChanged -= OnPauseStateChanged;

			// Passing false plays PlayEffectOnUnpause, if it is set, whenever the component is
			// destroyed, whether or not the game was paused.
			OnPauseStateChanged(false);
		}

		/// <summary>
		/// Chooses the pause or unpause effect by the flag. A null or empty effect name plays
		/// nothing.
		/// </summary>
		private void OnPauseStateChanged(bool isPaused)
		{
			if (isPaused)
			{
				if (!string.IsNullOrEmpty(PlayEffectOnPause))
					Effect.Play(PlayEffectOnPause);
			}
			else
			{
				if (!string.IsNullOrEmpty(PlayEffectOnUnpause))
					Effect.Play(PlayEffectOnUnpause);
			}
		}
	}
}
