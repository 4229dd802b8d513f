/*
 * Runs a shamrock reward and scene change once, in response to a shared trigger. Start registers
 * DoSequence as the trigger listener and stamps child trinket-collection components with the
 * shamrock id that matches the transition type. When the trigger fires, DoSequence starts
 * DoSequenceRoutine. That routine waits for the optional delay, records the shamrock, then loads a
 * scene. The shamrock and the scene both depend on _transitionType.
 */
using System;
using System.Collections;
using Melbetix.SuperLucky.EditorHelpers;
using Melbetix.SuperLucky.Gameplay.Trinkets;
using Melbetix.SuperLucky.Global;
using Melbetix.SuperLucky.Records;
using Melbetix.SuperLucky.StatTracking;
using Melbetix.Unity.Config;
using Melbetix.Unity.Events;
using UnityEngine;

namespace Melbetix.SuperLucky.Sequences
{
    public class ShamrockTransitionSequence : MonoBehaviour
    {
        const string LevelCompleteShamrockId = "shamrock1";
        const string HiddenShamrockId = "shamrock2";
        
        enum TransitionType { CompleteLevel, LoadPreviousScene, LoadNewScene }

        //--------
        [SerializeField]
        [SharedTrigger(VisualLinkType.Trigger)]
        string _doSequenceListener;

        [Header("Shamrock rewards. Do not touch.")]
        [SerializeField] StatEventScriptableObject _completionRewardStat;
        [SerializeField] StatEventScriptableObject _hiddenRewardStat;
        
        //--------
        [SerializeField] TransitionType _transitionType;

        [SerializeField][Tooltip("Scene to load if our transition type is LoadNewScene.")]
        string _sceneToLoad;
        
        bool _doingSequence;
        [SerializeField] float _sequenceDelay = 4f;

        //--------
        void CollectReward(StatEventScriptableObject stat, string itemId)
        {
            // give shamrock reward
            SuperLuckyRecordManager.Instance.LevelStats.CollectItem(itemId);
            // The numeric suffix becomes a zero-based slot, e.g. "shamrock1" gives 1 - 1 = 0 and
            // "shamrock2" gives 1. The null-conditional skips this when no collection manager
            // instance exists.
            Ui.ShamrockCollectionManager.Instance?.AddNewCollection(int.Parse(itemId.Substring("shamrock".Length)) - 1);
            var tracker = TypeRegistry.Resolve<IStatTracker>();
            // Posts a copy of the asset's stat event rather than the asset's own instance.
            tracker.ForcePostStatEvent(stat.GetCopyOfStatEvent(), string.Empty);
        }
        
        IEnumerator DoSequenceRoutine()
        {
            // With a delay of zero or less there is no yield, so the reward and load happen inside
            // the trigger call itself.
            if (_sequenceDelay > 0)
                yield return new WaitForSeconds(_sequenceDelay);
           
            switch (_transitionType)
            {
                case TransitionType.CompleteLevel:
                    // Level completion grants the first shamrock; both other transition types
                    // grant the hidden one.
                    CollectReward(_completionRewardStat, LevelCompleteShamrockId);
                    GameConfiguration.Instance.SendLevelEnd("Load Level Sequence");
                    // An empty scene name falls back to the last visited hub. The result is
                    // written into the field, so it stays for any later use.
                    if (string.IsNullOrEmpty(_sceneToLoad))
                    {
                        _sceneToLoad = SuperLuckyRecordManager.Instance.ProfileStats.LastVisitedHub.GetValue();
                    }
                    GameHook.Instance.LoadScene(_sceneToLoad, GameHook.LoadType.HubTransition);
                    break;
                
                case TransitionType.LoadPreviousScene:
                    CollectReward(_hiddenRewardStat, HiddenShamrockId);
                    // Returns to the level recorded by CheckpointManager rather than to
                    // _sceneToLoad.
                    GameHook.Instance.LoadScene(CheckpointManager.PreviousLevel, GameHook.LoadType.Progress);
                    break;
                
                case TransitionType.LoadNewScene:
                    CollectReward(_hiddenRewardStat, HiddenShamrockId);
                    GameHook.Instance.LoadScene(_sceneToLoad, GameHook.LoadType.Progress);
                    break;
            }
        }
        void DoSequence()
        {
            // Later triggers are ignored, and nothing here resets the flag, so the sequence runs
            // at most once per component.
            if (_doingSequence) return;
            _doingSequence = true;
            
            StartCoroutine(DoSequenceRoutine());
        }
        
        void Start()
        {
            SharedTrigger.Listen(this, DoSequence, _doSequenceListener);
            
            // Uses the same type-to-id mapping as DoSequenceRoutine, so the child trinkets
            // remember the same shamrock that gets collected.
            var shamrockId = (_transitionType == TransitionType.CompleteLevel) ? LevelCompleteShamrockId : HiddenShamrockId;
            
            var rewards = GetComponentsInChildren<RememberTrinketCollection>();
            foreach (var r in rewards)
            {
                r.SetItemId(shamrockId);
            }
        }

        void OnDrawGizmos()
        {
            VisualLinkManager.DrawInputTrigger(_doSequenceListener, this);
        }
    }
}
