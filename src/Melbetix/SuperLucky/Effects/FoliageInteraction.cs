/*
 * Reports a foliage disturbance to FoliageInteractionManager every frame. It sends either a
 * constant push carrying this frame's movement or a wave timed from its start. With a lifetime
 * set, its strength follows a curve and the object then destroys itself.
 */
using UnityEngine;

namespace Melbetix.SuperLucky.Effects
{
    public class FoliageInteraction : MonoBehaviour
	{
		#region SERIALIZED
		[SerializeField]
		private float _lifeTime = -1;

		[SerializeField]
		private AnimationCurve _intensityAnim;
		#endregion

		#region PUBLIC
		public bool IsWave;

		public float WaveSpeed = 5;
		public float WaveFrequency = 3;
		public float Size = 2;
		public float Intensity = 1;
		#endregion

		#region PRIVATE
		private Vector3 _lastPos = Vector3.zero;
		private float _currentLife = 0;
		private float _startTime;
		#endregion

		void Start()
		{
			_startTime = Time.time;
			_lastPos = transform.position;
		}

		void Update()
		{
			float intensity = Intensity;

			// This is per-frame displacement, not speed per second. It is zero on the first Update
			// because Start stored the same position.
			Vector3 _velocity = transform.position - _lastPos;
			_lastPos = transform.position;

			if (_lifeTime > -1)
			{
				_currentLife += Time.deltaTime;
				if (_currentLife > _lifeTime)
				{
					Destroy(gameObject);
				}
				float _lifeVal = Mathf.Clamp01(_currentLife / _lifeTime);
				intensity *= _intensityAnim.Evaluate(_lifeVal);
			}

			if (FoliageInteractionManager.Instance != null)
			{
				if (IsWave)
					FoliageInteractionManager.Instance.AddPushWave(transform.position, Size, intensity, WaveSpeed, WaveFrequency, _startTime);
				else
					FoliageInteractionManager.Instance.AddPushConstant(transform.position, Size, intensity, _velocity);
			}
		}
	}
}
