using System.Collections.Generic;
using UnityEngine;

namespace Melbetix.SuperLucky.Gameplay.Platforms
{
	/// <summary>
	/// When I move, all objects that have been tracked will move with me.
	/// 
	/// Need to track original positions of tracked objects relative to me so they can move in tandem.
	/// Also need to track the original difference in orientation for landing object (I want them to continue facing in the same direction when they land)
	/// </summary>
	public class MoveTrackedObjectsWithMe : MonoBehaviour
	{
		private class ObjectInfo
		{
			public ObjectInfo(Transform target, Transform parent)
			{
				_target = target;
				_parent = parent;
				if (!CheckIsValid())
					return;
				ConvertWorldToLocal(_target.position, _target.rotation, 
					_parent.position, _parent.rotation,
					out _localPosition, out _localRotation);
			}

			public Transform Target
			{
				get { return _target; }
			}

			bool CheckIsValid()
			{
				return _target != null && _parent != null;
			}

			public bool UpdatePositions(Vector3 positionDelta, Quaternion rotationDelta)
			{
				if (!CheckIsValid())
					return false;

				// We're also going to compensate for position influence from our rotation. RotateAround.
				var adjustedDelta = positionDelta;
				var rotatedPosition = rotationDelta * _localPosition;
				adjustedDelta += _parent.rotation * 
					Quaternion.Inverse(rotationDelta) * 
					(rotatedPosition - _localPosition);
				
				// Update our position. We need to make sure to take account of angular motion
                _target.position += adjustedDelta;

                _target.rotation *= rotationDelta;
				
				ConvertWorldToLocal(_target.position, _target.rotation, 
					_parent.position, _parent.rotation,
					out _localPosition, out _localRotation);

				return true;
			}
			
			Vector3 _localPosition;
			Quaternion _localRotation;
			Transform _target;
			Transform _parent;
		}

		[SerializeField] List<Transform> _toAdd;
		
		[SerializeField] bool _updateEveryFrame = true;

		List<ObjectInfo> _objects = new List<ObjectInfo>();

		Vector3 _lastPosition;
		Quaternion _lastRotation;

		static void ConvertWorldToLocal(Vector3 worldPosition, Quaternion worldRotation, 
			Vector3 parentPosition, Quaternion parentRotation,
			out Vector3 localPosition, out Quaternion localRotation)
		{
			// Convert from world space to parent space
			localPosition = worldPosition - parentPosition;
			localPosition = Quaternion.Inverse(parentRotation) * localPosition;
			
			localRotation = Quaternion.Inverse(parentRotation) * worldRotation;
		}

		bool Contains(Transform target)
		{
			if (target == null)
				return false;

			for (var i = 0; i < _objects.Count; i++)
			{
				var track = _objects[i];

				if (track == null)
					continue;

				if (track.Target == target)
					return true;
			}

			return false;
		}

		public bool TrackTransform(Transform target)
		{
			if (target == null)
				return false;
			if (Contains(target))
				return false;

			var track = new ObjectInfo(target, transform);
			_objects.Add(track);
			return true;
		}

		public bool UntrackTransform(Transform target)
		{
			if (target == null)
				return false;

			for (var i = 0; i < _objects.Count; i++)
			{
				var track = _objects[i];

				if (track == null)
					continue;

				if (track.Target == target)
				{
					_objects.RemoveAt(i);
					return true;
				}
			}

			return false;
		}

		public void UpdatePositions()
		{
			// Fast exit for no tracked objects
			if (_objects.Count == 0)
			{
				_lastPosition = transform.position;
				_lastRotation = transform.rotation;
				return;
			}

			// Calculate our position delta. No penalty for calculating, so leave this here.
			var delta = transform.position - _lastPosition; 
			var deltaRot = Quaternion.Inverse(_lastRotation) * transform.rotation; 
			_lastPosition = transform.position;
			_lastRotation = transform.rotation;

			// Offset each tracked object by our position delta
			for (var i = _objects.Count - 1; i >=0 ; i--)
			{
				var obj = _objects[i];

				if (!obj.UpdatePositions(delta, deltaRot))
					_objects.RemoveAt(i);
			}
		}

		void Start()
		{
			_lastPosition = transform.position;
			_lastRotation = transform.rotation;
			for (var i = 0; i < _toAdd.Count; i++)
			{
				TrackTransform(_toAdd[i]);
			}
		}
		
		private void Update()
		{
			if (_updateEveryFrame)
				UpdatePositions();
		}
	}
}
