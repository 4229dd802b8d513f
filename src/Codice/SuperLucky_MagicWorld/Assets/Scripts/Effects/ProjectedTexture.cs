/*
 * Deactivates the object at Start when the option to spawn only while running is set and the
 * player is not running. Otherwise it builds a private copy of the projected material, set up with
 * the texture and blend modes, and puts it on the mesh renderer. Update then fades the copy from 0
 * to 1 over _LifeTime seconds, writing fade amount and elapsed time into it. At the end it
 * deactivates the object, and OnDestroy frees the copy.
 */
using UnityEngine;
using Melbetix.Unity.Debug;
using Melbetix.SuperLucky.Gameplay.Player;

namespace Melbetix.SuperLucky.Effects
{
	public class ProjectedTexture : MonoBehaviour
	{

		[SerializeField]
		private Material _projectedMaterial;

		[SerializeField]
		private Texture _projectedTexture;

		[SerializeField]
		private MeshRenderer _meshRenderer;

		[SerializeField]
		private bool _OnlySpawnIfPlayerIsRunning;

		private Material _instancedMaterial;

		[SerializeField]
		private UnityEngine.Rendering.BlendMode _SourceBlendMode = UnityEngine.Rendering.BlendMode.One;

		[SerializeField]
		private UnityEngine.Rendering.BlendMode _DestBlendMode = UnityEngine.Rendering.BlendMode.One;

		[SerializeField]
		private float _LifeTime = 1f;
		private float _StartTime = -1f;

		void Start()
		{
			if (_OnlySpawnIfPlayerIsRunning)
			{
				bool isPlayerRunning = false;
				// Only the clip with the highest blend weight on layer 0 decides the result, and a
				// tie keeps the earlier clip. For example, run at 0.3 and idle at 0.7 counts as
				// not running.
				var highestIndividualWeight = 0.0f;
				var controller = PlayerController.Instance;
				if (controller != null && controller.VisualController != null && controller.VisualController.Animator != null)
				{
					var clipInfos = controller.VisualController.Animator.GetCurrentAnimatorClipInfo(0);
					for (var i = 0; i < clipInfos.Length; i++)
					{
						if (clipInfos[i].weight > highestIndividualWeight)
						{
							highestIndividualWeight = clipInfos[i].weight;
							isPlayerRunning = clipInfos[i].clip.name.Contains("FoxRun");
						}
					}
						
				}

				if (!isPlayerRunning)
				{
					gameObject.SetActive(false);
					return;
				}
			}
			SetupProjection();
		}

		void OnDestroy()
		{
			if (_instancedMaterial != null)
			{
				DestroyImmediate(_instancedMaterial);
			}
		}

		/// <summary>
		/// Set up the material
		/// </summary>
		protected virtual void SetupProjection()
		{
			if (_meshRenderer == null)
			{
				//Just quit quietly for now, mostly on mobile
				return;
			}

			// Destroying any earlier copy before making a new one keeps repeated setup from
			// leaving material instances behind.
			if (_instancedMaterial != null)
			{
				DestroyImmediate(_instancedMaterial);
			}

			_instancedMaterial = new Material(_projectedMaterial);
			_instancedMaterial.SetTexture("_MainTex", _projectedTexture);
			_instancedMaterial.SetInt("_SrcBlendMode", (int)_SourceBlendMode);
			_instancedMaterial.SetInt("_DstBlendMode", (int)_DestBlendMode);
			_instancedMaterial.SetFloat("_FadeAmt", 0f);
			// This copy belongs to this object alone, so other renderers that use the source
			// material are not changed.
			_meshRenderer.sharedMaterial = _instancedMaterial;
		}

		void OnEnabled()
		{
			if (_meshRenderer == null)
				gameObject.SetActive(false);
			if (_projectedMaterial == null)
				gameObject.SetActive(false);
			if (_projectedTexture == null)
				gameObject.SetActive(false);

			if (!gameObject.active)
				DebugMelbetix.LogError("Invalid settings on ProjectedTexture " + gameObject);
		}

		void Update()
		{
			if (_LifeTime > 0f)
			{
				// A negative _StartTime marks a fade that has not begun, so the clock starts on
				// the first Update after enabling.
				if (_StartTime < 0f)
				{		
					_StartTime = Time.time;
					if (_instancedMaterial != null)
						_instancedMaterial.SetFloat("_StartTime", _StartTime);
				}

				// For example, a _LifeTime of 2 with 1 second elapsed gives a fade amount of 0.5.
				var amt = Mathf.Clamp01((Time.time - _StartTime) / _LifeTime);

				if (amt >= .999f)
				{
					// Resetting to -1 lets the fade start again from zero if the object is
					// reactivated.
					_StartTime = -1f;
					gameObject.SetActive(false);
					return;
				}
				else if (_instancedMaterial != null)
				{
					_instancedMaterial.SetFloat("_FadeAmt", amt);

					//We don't get to use the actual value, so we have to calc it
					_instancedMaterial.SetFloat("_ElapsedTime", Time.time - _StartTime);
				}
			}
		}
	}

}
