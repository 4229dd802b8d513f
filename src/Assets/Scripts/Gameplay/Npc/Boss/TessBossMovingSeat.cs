/*
 * Moves a seat in steps. Each listen trigger shifts its target by _positionOffset, and Update
 * slides it there at _moveSpeed. The final trigger sends it back to where it started at
 * _finalMoveSpeed. Near that point it sends _finalCompleteTrigger once and returns to normal
 * stepping.
 */
using UnityEngine;
using Melbetix.SuperLucky.EditorHelpers;
using Melbetix.Unity.Events;

namespace Melbetix.SuperLucky.Gameplay.Npc.Boss
{
    public class TessBossMovingSeat : Element
    {
        [SerializeField]
        [SharedTrigger(VisualLinkType.Trigger, false),
        Tooltip("The sharedTrigger string to listen for")]
        string _listenTrigger = null;
        
        [SerializeField]
        [SharedTrigger(VisualLinkType.Trigger, false),
        Tooltip("The final sharedTrigger string to listen for")]
        string _finalListenTrigger = null;
        
        [SerializeField]
        [SharedTrigger(VisualLinkType.Trigger, true),
        Tooltip("The trigger to send when object has returned")]
        string _finalCompleteTrigger = null;

        [SerializeField] Vector3 _positionOffset = Vector3.zero;
        bool _isFinal = false;
        Vector3 _finalPosition;
        Vector3 _targetPosition;

        [SerializeField] float _moveSpeed = 10f;
        [SerializeField] float _finalMoveSpeed = 10f;

        void Start()
        {
            SharedTrigger.Listen(this, React, _listenTrigger);
            SharedTrigger.Listen(this, FinalReact, _finalListenTrigger);

            // Both positions are taken from the scene placement, so the final return always goes
            // back to the starting point, not to the last step.
            _targetPosition = transform.position;
            _finalPosition = transform.position;
        }

        void React()
        {
            // Offsets that arrive during the final return are ignored so the return is not
            // diverted.
            if (!_isFinal)
                _targetPosition += _positionOffset;
        }

        void FinalReact()
        {
            _targetPosition = _finalPosition;
            // Setting this also switches Update to _finalMoveSpeed.
            _isFinal = true;
        }
        
        void Update()
        {
            if (transform.position != _targetPosition)
            {
                // MoveTowards never overshoots. At 10 units per second and 60 frames per second,
                // each frame moves at most about 0.167 units.
                transform.position = Vector3.MoveTowards(transform.position, _targetPosition, _isFinal ? _finalMoveSpeed * Time.deltaTime : _moveSpeed * Time.deltaTime);

                // This can fire a frame before the seat actually reaches the spot. Because
                // _isFinal is cleared here, the last sliver is then covered at _moveSpeed.
                if (_isFinal && Vector3.Distance(transform.position, _finalPosition) < 0.1f)
                {
                    if (!string.IsNullOrEmpty(_finalCompleteTrigger))
                    {
                        SharedTrigger.Send(_finalCompleteTrigger, gameObject, ClockworkTriggerType.Manual);
                    } 
                    _isFinal = false;
                }
            }
        }
    }
}
