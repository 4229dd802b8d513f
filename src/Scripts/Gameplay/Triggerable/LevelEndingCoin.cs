/*
 * Ends a level when the player reaches this trigger, either through a player collision event or
 * through the base trigger's enter callback. Both paths go through TryTrigger. It acts once per
 * instance and is skipped when the active game mode refuses to continue; otherwise it notifies the
 * game, turns the player to face the camera, locks movement, input, colliders and position, and
 * starts the end-of-level coroutine. At Start, the level record decides which coin is shown.
 * CelebrateNewLevel updates the progress bar text, plays the optional effects and sound, and
 * records the level's info when a list is present.
 */
using System;
using System.Collections.Generic;
using Melbetix.Events;
using Melbetix.SuperLucky.Gameplay.Player;
using Melbetix.SuperLucky.Gsfu;
using Melbetix.SuperLucky.Records;
using Melbetix.SuperLucky.Ui;
using Melbetix.Unity.Audio;
using Melbetix.Unity.Debug;
using Melbetix.Unity.Events;
using UnityEngine;
using Array = System.Array;
using Debug = UnityEngine.Debug;

namespace Melbetix.SuperLucky.Gameplay.Triggerable
{
    using Game = global::Game;
    using Camera = UnityEngine.Camera;
    public partial class LevelEndingCoin : TriggerOnPlayerTrigger
    {
        /// <summary>
        /// Per-type coin setup; _coins is indexed by MegaCoinType, so entry 0 is gold and entry 1
        /// is silver.
        /// </summary>
        [Serializable]
        public class MegaCoin
        {
            public GameObject Coin;
            public Animator Animator;
            public int XpReward;
        }

        public enum MegaCoinType
        {
            Gold = 0,
            Silver,

            /// <summary>
            /// Count is not a coin type; it sizes _coins, so any new type must be added before it.
            /// </summary>
            Count
        }

        /// <summary>
        /// DetermineCoinType walks every entry, activating only the one whose index equals
        /// _coinType and hiding the rest.
        /// </summary>
        [SerializeField] private MegaCoin[] _coins = new MegaCoin[(int)MegaCoinType.Count];
        [SerializeField] private string _celebrationParticleEffect = "EndLevelConfetti";
        [SerializeField] private Transform _celebrationEffectOrigin;
        [SerializeField] private GameObject _celebrationFireworks;
        [SerializeField] private string _celebrationSfxEffect = "EndOfLevelBalloon";
        [SerializeField] private float _coinHeightAboveLucky;
        [SerializeField] private GameObject _piggy;
        [SerializeField] private string _levelToTransitionTo;
        [SerializeField] private int _missionNumber;
        private bool _triggered;
        private MegaCoinType _coinType;
        private List<GsfuDataSerializer.LevelingChartInfo> _levelsAttained;

        private void OnPlayerCollision(PlayerCollisionEvent e)
        {
            TryTrigger(e.Controller);
        }

        protected override void OnPlayerEnter(PlayerController player)
        {
            TryTrigger(player);
        }

        private void TryTrigger(PlayerController player)
        {
            // _triggered latches, so later collision or enter events don't restart the sequence.
            if (_triggered)
                return;
            // A null active mode doesn't block; only a mode reporting it can't continue does, and
            // then _triggered stays false so a later contact can retry.
            if (Game.ActiveMode != null && !Game.ActiveMode.CanContinueToNextLevel())
                return;
            Game.NotifySceneComplete();
            _triggered = true;
            // The visual controller's look direction and the root rotation are both set to world
            // -Z before the visual controller is disabled, while the head is pointed at the main
            // camera.
            Vector3 flatDirToCamera = Vector3.back;
            var visController = player.GetComponent<PlayerVisualController>();
            visController.SetLookForward(flatDirToCamera);
            visController.enabled = false;
            var headLook = player.GetComponent<PlayerHeadLookController>();
            player.transform.rotation = Quaternion.LookRotation(flatDirToCamera);
            headLook.ForcedLookTarget = Camera.main.transform;
            headLook.InteractWithCamera = false;
            // The control override and position lock are both keyed to this component.
            player.AddControlOverride(this);
            player.MovementEnabled = false;
            player.Input.InputEnabled = false;
            HelperFunctions.ToggleAllColliders(player.transform, false, true, false);
            player.AddPositionLock(this);
            StartCoroutine(RunEndOfLevelSequence());
        }

        private void DetermineCoinType()
        {
            _coinType = MegaCoinType.Gold;
            // Gold by default, silver when the level record says the level was already complete.
            if (SuperLuckyRecordManager.Instance.LevelStats.WasLevelComplete())
                _coinType = MegaCoinType.Silver;
            for (int i = 0; i < _coins.Length; i++)
                _coins[i].Coin.SetActive(i == (int)_coinType);
        }

        private void Start()
        {
            this.RegisterEventHandler<PlayerCollisionEvent>(OnPlayerCollision);
            DetermineCoinType();
        }

        private void CelebrateNewLevel(int newLevel)
        {
            UiProgressBar.Instance.Text = newLevel.ToString();
            if (_celebrationEffectOrigin != null)
                EffectUtil.PlayEffect(_celebrationEffectOrigin, _celebrationParticleEffect);
            if (_celebrationFireworks != null)
            {
                // Emission rate becomes 3 / duration, about three particles per loop; a 1.5 s
                // duration gives 2 per second.
                var explosionCount = 3;
                GameObject fireworks = Instantiate(_celebrationFireworks, _celebrationFireworks.transform.position, Quaternion.identity);
                fireworks.transform.parent = transform;
                fireworks.SetActive(true);
                ParticleSystem system = fireworks.GetComponent<ParticleSystem>();
                if (system != null)
                    system.emissionRate = explosionCount/system.duration;
            }
            MelbetixAudio.PostEvent(_celebrationSfxEffect);
            // Skipped while _levelsAttained is null.
            if (_levelsAttained != null)
                _levelsAttained.Add(GsfuDataSerializer.Instance.GetLevelInfo(newLevel));
        }
    }
}
