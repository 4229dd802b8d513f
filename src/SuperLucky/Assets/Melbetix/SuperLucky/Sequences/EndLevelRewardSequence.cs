/*
 * Plays an end-of-level cutscene in which each reward appears as a chest that the player opens and
 * then dismisses with the action button. Start waits for the camera motor, starts DoSequence and
 * then locks the player in place. DoSequence builds the reward list from ScoreScreenData and runs
 * SpawnChest for one package at a time. SpawnChest hands each chest to OpenChest. When every chest
 * is done, the cutscene camera zone is removed and the next scene loads. StartSequence fills
 * _scoreScreenData and _rewardPackages, and DoSequence then reads them.
 */
using Melbetix.SuperLucky.Camera;
using Melbetix.SuperLucky.Gameplay.Player;
using Melbetix.SuperLucky.Rewards;
using System.Collections;
using System.Collections.Generic;
using UnityEngine;
namespace Melbetix.SuperLucky.Sequences
{
    public class EndLevelRewardSequence : PlayerControlOverride
    {
        [SerializeField] private GameObject _bronzeChestPrefab;
        [SerializeField] private GameObject _silverChestPrefab;        
        [SerializeField] private GameObject _goldChestPrefab;
        [SerializeField] private Transform _chestAnchor;
        [SerializeField] private GameObject _poofParticlePrefab;
        private ParticleSystem _poofParticle;
        [SerializeField] private Transform _poofParticleAnchor;
        /// <summary>
        /// Cached the first time StartSequence runs. It may stay null, and then the fallback reward
        /// and the hub scene are used.
        /// </summary>
        private ScoreScreenData _scoreScreenData;
        /// <summary>
        /// A CameraZone on this same GameObject. It is added to the camera motor for the cutscene
        /// and removed in EndSequence.
        /// </summary>
        private CameraZone _cutSceneZone;

        /// <summary>
        /// Trigger names on the chest's Animator: the first starts opening and the second, set
        /// after the dismissing swipe, starts its disappearance.
        /// </summary>
        [SerializeField] private string _chestOpenTrigger = "Action";
        [SerializeField] private string _chestDisappearTrigger = "Reset";
        [SerializeField] private float _delayAfterCameraTransitionBeforeAnimation = 1f;
        [SerializeField] private float _timeUntilChestsAppear = 1f;
        [SerializeField] private float _delayAfterPoofBeforeChestSpawn = 0.25f;
        [SerializeField] private float _delayBeforeNextChestSpawns = 0.4f;
        [SerializeField] private float _delayAfterChestOpensBeforeTreasureSpawns = 0.1f;
        /// <summary>
        /// Seconds waited after the swipe that opens a chest before its open trigger fires.
        /// </summary>
        [SerializeField] private float _delayAfterChestSpawnsBeforeChestOpens = 0.2f;
        [SerializeField] private float _delayAfterSwipeBeforeRewardDisappears = 0.1f;
        [SerializeField] private float _rewardScaleOutDuration = 0.1f;
        [SerializeField] private float _delayAfterChestSpawnToGivePlayerControl = 0.2f;
        private List<RewardPackage> _rewardPackages = new List<RewardPackage>();

        /// <summary>
        /// Pairs a chest prefab with the reward string that RewardChest.PrepareChest receives.
        /// </summary>
        private class RewardPackage
        {
            public GameObject ChestPrefab;
            public string Reward;

            public RewardPackage(GameObject prefab, string reward)
            {
                ChestPrefab = prefab;
                Reward = reward;
            }
        }

        /// <summary>
        /// Unity runs an IEnumerator Start as a coroutine, so this polls once per frame until
        /// CameraMotor exists and reports ReadyToGo.
        /// </summary>
        private IEnumerator Start()
        {
            while (CameraMotor.Instance == null || CameraMotor.Instance.ReadyToGo == false)
            {
                yield return null;
            }

            _cutSceneZone = GetComponent<CameraZone>();
            // DoSequence runs up to its first yield inside this call, so StartSequence has already
            // added the camera zone before the player is locked below.
            StartCoroutine(DoSequence());

            PlayerController player = PlayerController.Instance;
            PlayerHeadLookController headLook = player.GetComponent<PlayerHeadLookController>();

            player.AddPositionLock(this);
            player.VisualController.UseExternalLookDirection = true;
            player.ForceStateAndJumpType(PlayerControllerState.Default, PlayerJumpType.None);
            player.SetXZVelocity(Vector3.zero);
            headLook.InteractWithCamera = false;
            TakeControl();
        }

        /// <summary>
        /// Returns the bronze prefab for every reward and ignores the argument.
        /// </summary>
        private GameObject DetermineChestTypeForReward(string reward)
        {            
            return _bronzeChestPrefab;
        }

        private void StartSequence()
        {
            CameraMotor.AddZone(_cutSceneZone);
            // The list is rebuilt on each call, so running the sequence again does not duplicate
            // packages.
            _rewardPackages = new List<RewardPackage>();
            if (_scoreScreenData == null)
            {
                _scoreScreenData = StaticData.Get<ScoreScreenData>();
            }

            // Missing data gives one fallback bronze chest. An empty Rewards list gives zero
            // packages, so no chest spawns and the sequence goes straight to the final delay and
            // the scene load.
            if (_scoreScreenData == null || _scoreScreenData.Rewards == null)
            {
				_rewardPackages.Add(new RewardPackage(_bronzeChestPrefab, "BronzeChest"));
				return;
            }

            for (int i = 0; i < _scoreScreenData.Rewards.Count; i++)
            {
                _rewardPackages.Add(new RewardPackage(DetermineChestTypeForReward(_scoreScreenData.Rewards[i]), _scoreScreenData.Rewards[i]));
            }
        }

        private void EndSequence()
        {
            CameraMotor.RemoveZone(_cutSceneZone);
            CameraMotor.Instance.Warp(true, true);
        }

        private IEnumerator DoSequence()
        {
            StartSequence();
            yield return new WaitForSeconds(_delayAfterCameraTransitionBeforeAnimation);

            // Yielding the nested enumerator makes each chest finish before the next poof appears.
            for (int i = 0; i < _rewardPackages.Count; i++)
            {
                yield return SpawnChest(_rewardPackages[i]);
            }

            yield return new WaitForSeconds(_delayAfterChestSpawnToGivePlayerControl);
            EndSequence();

            // Loads LevelAfterScoreScreen when it is set, and otherwise the hub scene.
            if (_scoreScreenData != null && !string.IsNullOrEmpty(_scoreScreenData.LevelAfterScoreScreen))
                GameHook.Instance.LoadScene(_scoreScreenData.LevelAfterScoreScreen, GameHook.LoadType.Progress);
            else
                GameHook.Instance.LoadScene("HubLuckysHouse", GameHook.LoadType.Progress);
        }

        private IEnumerator SpawnChest(RewardPackage rewardPackage)
        {
            GameObject poof = GameObject.Instantiate(_poofParticlePrefab, _poofParticleAnchor.position, _poofParticleAnchor.rotation);
            yield return new WaitForSeconds(_delayAfterPoofBeforeChestSpawn);

            GameObject chest = GameObject.Instantiate(rewardPackage.ChestPrefab, _chestAnchor.position, _chestAnchor.rotation);
            // Checked each frame: the loop continues only when the player is idle and the action
            // button is pressed down.
            while (PlayerController.Instance.ActionState != PlayerActionState.None || !PlayerController.Instance.Input.ActionButtonDown)
            {
                yield return null;
            }

            // The swipe is the visible answer to the press that opens the chest.
            PlayerController.Instance.TailSwipe(Vector3.zero);
            yield return new WaitForSeconds(_delayAfterChestSpawnsBeforeChestOpens);

            yield return StartCoroutine(OpenChest(chest, rewardPackage));
        }

        private IEnumerator OpenChest(GameObject chest, RewardPackage rewardPackage)
        {
            Animator chestAnimator = chest.GetComponentInChildren<Animator>();
            chestAnimator.SetTrigger(_chestOpenTrigger);
            yield return new WaitForSeconds(_delayAfterChestOpensBeforeTreasureSpawns);

            RewardChest rewardChest = chest.GetComponent<RewardChest>();
            rewardChest.PrepareChest(rewardPackage.Reward, 1);

            GameObject reward = rewardChest.OpenChest();
            // Places the reward at the chest anchor, offset by its own local position, then
            // parents it with worldPositionStays so it keeps that spot and follows the chest.
            reward.transform.position = _chestAnchor.position + reward.transform.localPosition;
            reward.transform.SetParent(chest.transform, true);
            // A second press is needed to dismiss the reward shown.
            while (PlayerController.Instance.ActionState != PlayerActionState.None || !PlayerController.Instance.Input.ActionButtonDown)
            {
                yield return null;
            }

            PlayerController.Instance.TailSwipe(Vector3.zero);
            chestAnimator.SetTrigger(_chestDisappearTrigger);

            SelfDestruct rewardDestruct = reward.AddComponent<SelfDestruct>();
            rewardDestruct.Delay = _delayAfterSwipeBeforeRewardDisappears;
            rewardDestruct.ScaleOutDuration = _rewardScaleOutDuration;
            rewardDestruct.ScaleOut = true;

            // The chest prefab must already carry a SelfDestruct component, which is enabled here.
            // Waiting its Delay keeps the next chest from spawning until that time has passed.
            SelfDestruct chestDestruct = chest.GetComponent<SelfDestruct>();
            chestDestruct.enabled = true;
            yield return new WaitForSeconds(chestDestruct.Delay);
        }
    }
}
