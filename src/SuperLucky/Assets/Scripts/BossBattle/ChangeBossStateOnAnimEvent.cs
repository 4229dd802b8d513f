/*
 * Switches the BossBattleManager on the same GameObject to a configured state when the assigned
 * AnimationEffects raises a keyframe event with the configured name.
 */
using System;
using UnityEngine;

namespace Melbetix.SuperLucky.Gameplay.BossBattle
{
    public class ChangeBossStateOnAnimEvent : MonoBehaviour
    {
        [SerializeField]
        private AnimationEffects _animationEffects;
        [SerializeField]
        private string _animEventName;
        [SerializeField]
        private string _stateToChangeTo;
        BossBattleManager _battleManager;

        void Start()
        {
            if (_animationEffects != null)
            {
                _animationEffects.AnimationCallback += KeyFrameEventCallback;
            }
            _battleManager = GetComponent<BossBattleManager>();
        }

        void KeyFrameEventCallback(string eventName)
        {
            // String.Compare returns 0 only for an exact, case-sensitive match.
            if(String.Compare(eventName, _animEventName) == 0 && _battleManager != null)
            {
                _battleManager.GoToState(_stateToChangeTo);
            }
        }
    }
}
