/*
 * Each frame, rolls the object about the horizontal axis across its movement since the last frame.
 * For example, moving 0.1 units with _rollAmount 1 turns it 5.7325 degrees.
 */
using UnityEngine;

namespace Melbetix.SuperLucky.Effects
{
	public class RollByVelocity : MonoBehaviour 
	{

		Vector3 _lastPos;

		[Tooltip("For accurate rolling spheres 1/diameter")]
		[SerializeField]
		float _rollAmount = 1f;

		void Start()
		{
			_lastPos = transform.position;
		}

		void Update()
		{
			Vector3 curPos = transform.position;
			Vector3 moveVec = _lastPos - curPos;
			Vector3 worldRot = Vector3.Cross(moveVec.normalized, Vector3.up);
			worldRot.Normalize();
			transform.Rotate(worldRot, moveVec.magnitude * _rollAmount * 57.325f, Space.World);

			_lastPos = curPos;

			
		}
	}

}
