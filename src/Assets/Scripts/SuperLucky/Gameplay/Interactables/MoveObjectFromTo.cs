using Melbetix.SuperLucky.EditorHelpers;
using Melbetix.Unity.Events;
using UnityEngine;

// This script is generic, you can move an object from a to b on trigger or automatically.
// Use it for moving platforms, elevators or cube switches.
namespace Melbetix.SuperLucky.Gameplay.Interactables
{
	public class MoveObjectFromTo : MonoBehaviour
    {
        public enum MoveType
        {
            Trigger,
            Automatic
        }

        [SerializeField]
		private MoveType objectMoveType = MoveType.Trigger;

		[SerializeField]
		[SharedTrigger(VisualLinkType.Trigger)]
		[Header("Trigger")]
		string _receiveTrigger;

		bool _moveTargetTo = false;

		[SerializeField]
		[Header("Automatic")]
		float _switchDirectionDelay = 2;

		[SerializeField]
		Vector3 _toPositionOffset = Vector3.zero;

		[SerializeField]
		float _moveSpeed = 2;

		float _switchDirectionTimer = 0.0f;

		Vector3 _fromPosition = Vector3.zero;

		// Calculate the destination position through fromPosition and the move offset from fromPosition.
		Vector3 _toPosition = Vector3.zero;

		void Start ()
		{
			_fromPosition = transform.position;
			_toPosition = _fromPosition + _toPositionOffset;
			
			SharedTrigger.Listen (this, (System.Action)React, _receiveTrigger);
		}
		
		void Update ()
		{		
			if (objectMoveType == MoveType.Automatic)
			{
                // Switch object sidew depending on the distance (Apply 0.01f request as Vector3.Distance does not reach the 0 distance due to float conversions.)
                if((_moveTargetTo && Vector3.Distance(transform.position, _toPosition) <= 0.01f) ||
					(!_moveTargetTo && Vector3.Distance(transform.position, _fromPosition) <= 0.01f))
				{
					_switchDirectionTimer += Time.deltaTime;
				}
				
				if (_switchDirectionTimer >= _switchDirectionDelay)
				{
					_switchDirectionTimer = 0.0f;
					_moveTargetTo = !_moveTargetTo;
				}
			}
			
			if (_moveTargetTo)
			{
				transform.position = Vector3.MoveTowards (transform.position, _toPosition, _moveSpeed * Time.deltaTime);
			}
			else
			{
				transform.position = Vector3.MoveTowards (transform.position, _fromPosition, _moveSpeed * Time.deltaTime);
			}
		}

		void React()
		{
			if (objectMoveType == MoveType.Trigger)
			{
				_moveTargetTo = !_moveTargetTo;
			}
		}
    }
}
