/*
 * Slides the object along Direction from its starting position, either swinging on a sine wave to
 * Length on both sides of it or travelling once toward the far end at Speed units per second.
 * Start must run first: it normalizes Direction and stores the start position, clock and base
 * speed that Update reads.
 */
using System.Linq;
using UnityEngine;
using UnityEngine.Serialization;

namespace Melbetix.SuperLucky.Gameplay.Platforms
{		
	public class MoveAlongLine : MonoBehaviour
	{		
		[SerializeField]
		[FormerlySerializedAs("Line")]
		[FormerlySerializedAs("_direction")]
		[Tooltip("Direction of line - start position is this gameObject's position")]
		public Vector3 Direction;
		public float Length = 10;
		public float Speed = 1;
		[SerializeField]
		bool _pingPong = true;
		
		public bool RandomOffset;
		
		private Vector3 _startPosition;
		private float _startTime;
		private float _timer;
		private float baseSpeed;
		
		[SerializeField]
		bool _useSpeedCurve;
		
		[SerializeField]
		[Tooltip("0,1 speed curve from startPos to startPos + length")]
		AnimationCurve _speedCurve;
		
		void Start()
		{
			Direction.Normalize();
			_startPosition = transform.position;
			_startTime = Time.time;
			baseSpeed = Speed;
			
			// Random phase of up to 2π; _timer copies it, so the speed curve still starts at zero
			// elapsed time.
			if (RandomOffset)
				_startTime += Random.value * Mathf.PI * 2f;
			
			_timer = _startTime;
		}
		
		void Update()
		{
			_timer += Time.deltaTime;
			
			if (_useSpeedCurve)
				Speed = baseSpeed * _speedCurve.Evaluate(_timer-_startTime);
			
			if (_pingPong)
				transform.position = _startPosition + Direction * Mathf.Sin (_timer * Speed) * Length;
			else
				transform.position = Vector3.MoveTowards(transform.position, _startPosition + Length * Direction.normalized, Time.deltaTime * Speed);
		}
		
		void OnDrawGizmos()
		{
			Gizmos.color = Color.yellow;
			Gizmos.DrawLine(transform.position - Direction*Length, 
				transform.position + Direction*Length);
		}
	}
}
