/*
 * Pops up the lucky-letter panel through a static instance, scaling it in, holding it, then
 * scaling it out. Show and ShowReward each cancel any running routine, hide the object and start a
 * fresh one. Unity cannot run a coroutine on an inactive object, so these routines run through
 * StaticCoroutine. The reward version also fires one effect per letter and hides the letters one
 * after another. A "before_load_level" event cancels the routine and hides the panel.
 */
using System.Collections;
using UnityEngine;
using Melbetix.SuperLucky;
using Melbetix.SuperLucky.Camera;
using Melbetix.SuperLucky.Gameplay.Player;
using Melbetix.SuperLucky.Global;
using Melbetix.SuperLucky.Effects;

namespace Melbetix.SuperLucky.Ui
{
    public class UiLuckyLetterPopupDisplay : MonoBehaviour
    {
        /// <summary>
        /// Set in Start; a later object takes over only when _overrideExistingInstance is set.
        /// </summary>
        static UiLuckyLetterPopupDisplay _instance;

        /// <summary>
        /// Both scales are passed to every tween, in and out.
        /// </summary>
        const float HideScale = 0.01f;
        const float BloopScale = 1.2f;

        [SerializeField]
        bool _overrideExistingInstance = false; 

        [SerializeField]
        float _showDelay = 1.5f;

        [SerializeField]
        float _showDuration = 2.0f;

        [SerializeField]
        float _scaleDuration = 0.5f;

        /// <summary>
        /// ShowRewardRoutine indexes both arrays from 0 to 4, so each needs at least five entries.
        /// </summary>
        [SerializeField]
        GameObject[] LuckyLetters = new GameObject[5];

        [SerializeField]
        EffectData[] _effects = new EffectData[5];

  
        /// <summary>
        /// The scale recorded in Start before hiding; every tween is given it as the base.
        /// </summary>
        Vector3 _localScale;
        Coroutine _activeRoutine;

        public static UiLuckyLetterPopupDisplay Instance 
        { 
            get 
            { 
                return _instance; 
            } 
        }

        /// <summary>
        /// Does nothing until an instance has registered in Start.
        /// </summary>
        public static void Show()
        {
            if (_instance == null)
            {
                return;
            }

            _instance.ShowInternal();
        }

        public static void ShowReward()
        {
            if (_instance == null)
            {
                return;
            }

            _instance.ShowRewardInternal();
        }

        void OnScaleOutFinished()
        {
            gameObject.SetActive(false);
        }

        IEnumerator ShowRoutine()
        {
            yield return new WaitForSeconds(_showDelay);

            gameObject.SetActive(true);

            // The same tween call is used to scale out below, differing only in its first flag.
            ScaleTo.PlayTween(transform, _localScale, HideScale, BloopScale, _scaleDuration, true, true, true);

            yield return new WaitForSeconds(_showDuration);

            ScaleTo.PlayTween(transform, _localScale, HideScale, BloopScale, _scaleDuration, false, true, true);

            // Waits out the scale-out tween before deactivating.
            yield return new WaitForSeconds(_scaleDuration);

            gameObject.SetActive(false);
        }

        IEnumerator ShowRewardRoutine()
        {
            yield return new WaitForSeconds(_showDelay);

            gameObject.SetActive(true);

            ScaleTo.PlayTween(transform, _localScale, HideScale, BloopScale, _scaleDuration, true, true, true);

            // With defaults, the panel stays up 0.3 s, then 5 × 0.75 s, then 0.5 s, then 0.5 s to
            // scale out: 5.05 s after the 1.5 s delay.
            yield return new WaitForSeconds(0.3f);

            for (int i = 0; i < 5; i++)
            {
                // The rotation is LookRotation of the camera's position, treated as a direction
                // from the world origin.
                _effects[i].DoEffects(PlayerController.Instance.Position, Quaternion.LookRotation(CameraMotor.Instance.MyCamera.transform.position), true);
                // Letters are only hidden here, one per step.
                LuckyLetters[i].SetActive(false);
                yield return new WaitForSeconds(0.75f);
            }

            yield return new WaitForSeconds(0.5f);

            ScaleTo.PlayTween(transform, _localScale, HideScale, BloopScale, _scaleDuration, false, true, true);

            yield return new WaitForSeconds(_scaleDuration);

            gameObject.SetActive(false);
        }

        void ShowInternal()
        {
            if (_activeRoutine != null)
            {
                StaticCoroutine.Cancel(_activeRoutine);
            }

            // Hides at once, so a popup already showing vanishes before the new delay starts.
            gameObject.SetActive(false);

            _activeRoutine = StaticCoroutine.Do(ShowRoutine());
        }

        void ShowRewardInternal()
        {
            if (_activeRoutine != null)
            {
                StaticCoroutine.Cancel(_activeRoutine);
            }

            gameObject.SetActive(false);

            _activeRoutine = StaticCoroutine.Do(ShowRewardRoutine());
        }

        void OnBeforeLoadLevel()
        {
            if (_activeRoutine != null)
            {
                StaticCoroutine.Cancel(_activeRoutine);
                // Cleared so a later Show has nothing stale to cancel.
                _activeRoutine = null;
            }

            gameObject.SetActive(false);
        }

        // Unity methods
        private void Start()
        {
            // With override set, the old panel is hidden and this one takes over; otherwise this
            // one hides itself and never registers.
            if (_instance != null)
            {
                if (_overrideExistingInstance)
                {
                    _instance.gameObject.SetActive(false);
                }
                else
                {
                    gameObject.SetActive(false);
                    return;
                }
            }

            _instance = this;

            _localScale = transform.localScale;
            gameObject.SetActive(false);

            // Only the object that registered as the instance subscribes to level loads.
            ApplicationEvents.Node.RegisterEventHandler("before_load_level", OnBeforeLoadLevel);
        }

        private void OnDestroy()
        {
            ApplicationEvents.Node.RemoveEventHandler("before_load_level", OnBeforeLoadLevel);
        }
    }
}
