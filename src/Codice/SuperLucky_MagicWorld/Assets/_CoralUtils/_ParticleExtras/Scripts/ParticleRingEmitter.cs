/*
 * Emits particles one at a time from points spaced evenly around a flat ring about this object. It
 * does this by moving the referenced particle system to a point before each emission. Start builds
 * a shuffled order of the points, and Update and BurstEmit depend on that array.
 */
using System;
using UnityEngine;

namespace Melbetix.SuperLucky.Effects
{
	public class ParticleRingEmitter : MonoBehaviour
	{

		[SerializeField]
		ParticleSystem _particles;

		int[]                       _emissionOrder;

		int _currentIndex = -1;

		float _toEmit = 0f;

		[SerializeField]
		int _pointsAroundRing = 16;

		[SerializeField]
		float _emissionRate = 10f;

		[SerializeField]
		float _ringLocalRadius = 1f;
		


		void Start()
		{
			_emissionOrder = new int [_pointsAroundRing];
			for (int i = 0; i < _emissionOrder.Length; i++)
			{
				_emissionOrder[i] = i;
			}

			for (int i = 0; i < _emissionOrder.Length; i++)
			{
				var temp = _emissionOrder[i];
				var swapTo = UnityEngine.Random.Range(0, _emissionOrder.Length);
				_emissionOrder[i] = _emissionOrder[swapTo];
				_emissionOrder[swapTo] = temp;
			}
		}

		void OnEnable()
		{
			_toEmit = 0f;
		}

		void EmitAtIndex(int index)
		{
			//transform to top level
			var angle = (float)index/(float)_emissionOrder.Length*Mathf.PI*2.0f;

			var localPosition = new Vector3(Mathf.Cos(angle), 0f , Mathf.Sin(angle))*_ringLocalRadius;

			_particles.transform.position = transform.TransformPoint(localPosition);

			_particles.Emit(1);
		}


		void Update()
		{
			if(_particles == null)
				return;

			// The rate is per ring point: 16 points at 10 per second give 160 emissions each
			// second. Any fraction below 1 carries over to the next frame.
			_toEmit += _emissionRate * _emissionOrder.Length * Time.deltaTime;
			
			while (_toEmit >= 1.0f)
			{
				_toEmit--;
				// Steps through the shuffled order and wraps around, so every point is used once
				// per cycle.
				_currentIndex = (_currentIndex + 1) % _emissionOrder.Length;
				EmitAtIndex(_emissionOrder[_currentIndex]);
			}

		}

		/// <summary>
		/// Emits once at every point in plain index order, without the shuffle.
		/// </summary>
		public void BurstEmit()
		{
			for (int i = 0; i < _emissionOrder.Length; i++)
			{
				EmitAtIndex(i);
			}
		}

	}

}
