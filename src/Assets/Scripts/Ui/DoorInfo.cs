/*
 * Runs a hub level door: it ties the door to a level's saved record, decides whether the door is
 * unlocked, and plays a reward sequence when the player returns near it. Outside code calls
 * TryUnlockLevel, which stores the region and level, loads the level stats through UpdateInfo and
 * sets _isUnlocked; most other methods read that state, so they need this call first.
 * NotifyPlayerSpawnedClose locks the player, shows newly collected shamrocks and pending coins,
 * then checks completion to send progression triggers and unlock the next door linked with
 * SetNextDoor. Foxhole doors take their completion trigger and blackboard variable from the next
 * door's cutscene.
 */
using Melbetix.SuperLucky.EditorHelpers;
using Melbetix.SuperLucky.Gameplay.GameProgress;
using Melbetix.SuperLucky.Records;
using Melbetix.SuperLucky.Sequences;
using Melbetix.SuperLucky.Gameplay.Trinkets;
using Melbetix.SuperLucky.WorldMap;
using Melbetix.Unity.Debug;
using Melbetix.Unity.Events;
using System.Collections;
using System.Collections.Generic;
using TMPro;
using UnityEngine;
using UnityEngine.Events;
using Melbetix.SuperLucky.Gameplay.Player;
using Melbetix.SuperLucky.Effects;
using Melbetix.SuperLucky.Global;

namespace Melbetix.SuperLucky.Ui
{
    public class DoorInfo : MonoBehaviour
    {
        private const float BloopInitialDelay = 1f;
        private const float ShamrockBloopTimeSpacing = 0.5f;
        public const float CoinBloopTimeSpacing = 0.15f;
        private const float DelayBeforeCutsceneAfterBloops = 1f;

        public Transform ExitAnchor
        {
            get { return _exitAnchor; }
        }

        public void SetNextDoor(DoorInfo nextDoor)
        {
            _nextDoor = nextDoor;
            FixTheHeckingFoxholeProgression();
        }

        private string GetShamrockBloopedKey(int shamrockIndex)
        {
            // Example: region R, scene S and index 0 give "shamrock_blooped.R.S_1", matching the
            // one-based shamrock item names. This needs _regionInfo and _levelInfo from
            // UpdateUnlockState.
            return string.Format("shamrock_blooped.{0}.{1}_{2}", _regionInfo.Region, _levelInfo.Scene, shamrockIndex + 1);
        }

        private void LockPlayerPosition()
        {
            // Both locks are keyed by this door, so UnlockPlayerPosition removes exactly these.
            PlayerController.Instance.AddPositionLock(this);
            PlayerController.Instance.AddInputLock(this);
        }

        private void UnlockPlayerPosition()
        {
            PlayerController.Instance.RemovePositionLock(this);
            PlayerController.Instance.RemoveInputLock(this);
        }

        public void NotifyPlayerSpawnedClose()
        {
            // StartCoroutine runs the routine up to its first yield, so the cutscene is registered
            // before the player is locked. The player stays locked until the routine ends.
            StartCoroutine(DoBloopCheck());
            LockPlayerPosition();
        }

        private void SendCompletionTriggers()
        {
            // This runs on each check after the level is complete, so repeat visits set the bool
            // and send the trigger again.
            if (!string.IsNullOrEmpty(_blackboardVariableOnComplete))
            {
                SuperLuckyRecordManager.Instance.GlobalBlackboard.SetBool(_blackboardVariableOnComplete, true, this);
            }

            if (!string.IsNullOrEmpty(_cutsceneTriggerOnComplete))
            {
                SharedTrigger.Send(_cutsceneTriggerOnComplete, this.gameObject, ClockworkTriggerType.Manual);
            }
        }

        private void HandleDirectUnlock()
        {
            // This is called on the next door. It writes the unlocked flag to that door's own
            // record and queues a save, but it does not itself call UnlockLevel.
            _recordLevelInfo.LevelStats.LevelUnlocked.SetValue(1.0f);
            _isUnlocked = true;
            if (_glowBeacon != null)
            {
                _glowBeacon.SetActive(true);
            }
            SuperLuckyRecordManager.Instance.AddTemporaryActiveContainer(_levelInfo.Scene);
            SuperLuckyRecordManager.Instance.DoDelayedSave();

            if (_directUnlockSequence != null)
            {
                _directUnlockSequence.SetActive(true);
            }
        }

        private void CheckForCutscene()
        {
            // Nothing happens until this door's level has been completed.
            if (!_levelStats.WasLevelComplete())
            {
                return;
            }

            SendCompletionTriggers();

            // _recordLevelInfo is null until the next door has run UpdateInfo, and a next door
            // that is already unlocked is left alone.
            if (_nextDoor != null && _nextDoor._recordLevelInfo != null && !_nextDoor._isUnlocked)
            {
                if (_nextDoor._levelInfo.IsBoss)
                {
                    // The boss reveal plays once per hub scene. The key, for example
                    // "Hub_last_door_sequence" when SceneUtility.GetSceneName returns Hub, is set
                    // before the sequence starts, so later visits skip it.
                    string bossCutSceneSeenKey = string.Format("{0}_last_door_sequence", SceneUtility.GetSceneName());
                    if (!SuperLuckyRecordManager.Instance.GlobalBlackboard.IsBoolTrue(bossCutSceneSeenKey))
                    {
                        SuperLuckyRecordManager.Instance.GlobalBlackboard.SetBool(bossCutSceneSeenKey, true, this);
                        if (_nextDoor._lastDoorRevealSequence != null)
                        {
                            _nextDoor._lastDoorRevealSequence.SetActive(true);
                        }
                    }
                }
                else
                {
                    _nextDoor.HandleDirectUnlock();
                }
            }
        }

        private IEnumerator DoBloopCheck()
        {
            CutsceneSequence.AddActiveCutscene(this);
            yield return null;

            HubDoorsManager.CheckForShamrockRegionAchievementComplete(_regionInfo.Region);

            bool[] bloops = new bool[_numShamrocksInLevel];
            bool anyBlooped = false;
            for (int i = 0; i < _numShamrocksInLevel; i++)
            {
                if (!_levelStats.HasCollectedItem("shamrock" + (i + 1)))
                {
                    continue;
                }

                string key = GetShamrockBloopedKey(i);
                // A collected shamrock bloops only if its key is not yet set. The key is set at
                // once, so each shamrock bloops once across all visits.
                bloops[i] = !SuperLuckyRecordManager.Instance.GlobalBlackboard.IsBoolTrue(key);
                if (bloops[i])
                {
                    UiShamrockDisplay.Instance.AddPendingSwoosh();
                    anyBlooped = true;
                    SuperLuckyRecordManager.Instance.GlobalBlackboard.SetBool(key, true, this);
                }
            }

            int coinsToBloop = SuperLuckyRecordManager.Instance.ProfileStats.PendingCoins.GetIntValue();

            if (anyBlooped)
            {
                yield return StartCoroutine(BloopShamrocksRoutine(bloops));
            }

            if (coinsToBloop > 0)
            {
                // Without shamrocks, the coins still get the initial delay that
                // BloopShamrocksRoutine would otherwise supply. Example: two new shamrocks and 120
                // pending coins take 1 s, then 2 × 0.5 s, then 3 × 0.15 s, then a final 1 s, about
                // 3.45 s in total.
                if (!anyBlooped)
                {
                    yield return new WaitForSeconds(BloopInitialDelay);
                }
                yield return StartCoroutine(BloopCoinsRoutine(coinsToBloop));
            }

            // Wait a bit after everything is finished before checking for cutscenes
            if (anyBlooped || coinsToBloop > 0)
            {
                yield return new WaitForSeconds(DelayBeforeCutsceneAfterBloops);
            }

            // The completion check runs after all reward animations, and only after it is the
            // player released and the cutscene unregistered.
            CheckForCutscene();
            UnlockPlayerPosition();
            CutsceneSequence.RemoveActiveCutscene(this);
        }

        private IEnumerator BloopCoinsRoutine(int coins)
        {
            if (_coinSwoosh != null)
            {
                // One swoosh is spawned per started 50 coins: 120 gives 3, 50 gives 1, 51 gives 2.
                // On this path the pending coin count is not changed here.
                int bloops = Mathf.CeilToInt(coins / 50f);
                for (int i = 0; i < bloops; i++)
                {
                    Instantiate(_coinSwoosh, Gameplay.Player.PlayerController.Instance.Position + Vector3.up, Quaternion.identity);
                    yield return new WaitForSeconds(CoinBloopTimeSpacing);
                }
            }
            else
            {
                DebugMelbetix.LogError(string.Format("Door {0} does not have its coin swoosh hooked up! Going ahead and granting coins.", name));
                // Without a swoosh prefab, the coins are granted at once and the pending count is
                // cleared.
                TrinketRewardManager.CollectPendingCoins(coins, false);
                SuperLuckyRecordManager.Instance.ProfileStats.PendingCoins.SetValue(0.0f);
            }
        }

        private IEnumerator BloopShamrocksRoutine(bool[] bloops)
        {
            // Both bounds apply, so shamrocks without a visual slot are skipped. Each newly
            // blooped visual that UpdateShamrockVisuals showed is hidden first so that it can
            // reappear.
            for (int i = 0; i < bloops.Length && i < _shamrockVisuals.Count; i++)
            {
                GameObject shamrock = _shamrockVisuals[i];
                if (shamrock == null || !bloops[i])
                {
                    continue;
                }

                shamrock.SetActive(false);
            }

            yield return new WaitForSeconds(BloopInitialDelay);

            for (int i = 0; i < bloops.Length && i < _shamrockVisuals.Count; i++)
            {
                if (!bloops[i])
                {
                    continue;
                }

                GameObject currentVisual = _shamrockVisuals[i];
                if (currentVisual == null)
                {
                    continue;
                }

                // Visuals reappear one at a time, with a 0.5 s wait after each one, including the
                // last.
                currentVisual.SetActive(true);
                if (_shamrockBloopInEffect != null)
                {
                    _shamrockBloopInEffect.DoEffects(currentVisual.transform.position);
                }
                yield return new WaitForSeconds(ShamrockBloopTimeSpacing);
            }
        }

        private void UpdateShamrockVisuals()
        {
            for (int i = 0; i < _shamrockVisuals.Count; i++)
            {
                GameObject currentVisual = _shamrockVisuals[i];
                if (currentVisual == null)
                {
                    continue;
                }

                // Slots past the level's shamrock count are hidden. For example, 3 shamrocks and 5
                // visuals hide slots 3 and 4, while slots 0 to 2 show if "shamrock1" to
                // "shamrock3" were collected.
                if (i >= _numShamrocksInLevel)
                {
                    currentVisual.SetActive(false);
                }
                else
                {
                    currentVisual.SetActive(_levelStats.HasCollectedItem("shamrock" + (i+1)));
                }
            }
        }

        private void FixTheHeckingFoxholeProgression()
        {
            // This acts only when no completion variable was set in the inspector, a next door
            // exists and this door is a foxhole. The next door's results are written straight into
            // this door's completion fields.
            if (!string.IsNullOrEmpty(_blackboardVariableOnComplete) ||
                _nextDoor == null)
            {
                return;
            }

            FoxHole thisFoxHole = GetComponent<FoxHole>();
            if (thisFoxHole == null)
            {
                return;
            }

            _nextDoor.GetTheHeckingFoxholeProgressionString(out _blackboardVariableOnComplete, out _cutsceneTriggerOnComplete);
        }

        private void GetTheHeckingFoxholeProgressionString(out string blackboardVariable, out string cutsceneTrigger)
        {
            blackboardVariable = null;
            cutsceneTrigger = null;

            // The cutscene is looked for among the children of the door's grandparent, taking the
            // first child other than this transform that has a CutsceneSequence.
            if (transform.parent == null ||
                transform.parent.parent == null)
            {
                return;
            }

            FoxHole thisFoxHole = GetComponent<FoxHole>();
            if (thisFoxHole == null)
            {
                return;
            }

            Transform finalFoxHole = transform.parent.parent;
            CutsceneSequence finalCutsceneSequence = null;
            for (int i = 0; i < finalFoxHole.childCount; i++)
            {
                Transform child = finalFoxHole.GetChild(i);
                if (child == transform)
                {
                    continue;
                }

                finalCutsceneSequence = child.GetComponent<CutsceneSequence>();
                if (finalCutsceneSequence != null)
                {
                    break;
                }
            }
            if (finalCutsceneSequence == null)
            {
                return;
            }

            Collider triggerCollider = finalCutsceneSequence.GetComponent<Collider>();
            if (triggerCollider != null &&
                triggerCollider.isTrigger)
            {
                // Disabling the trigger collider stops the cutscene from starting on contact, so
                // it starts only through the trigger registered below.
                triggerCollider.enabled = false;
            }

            // The trigger name embeds the door's world position, which keeps names from different
            // foxholes apart when the doors sit at distinct positions.
            cutsceneTrigger = string.Format("Foxhole_{0}_Cutscene_Start_Trigger", transform.position);
            finalCutsceneSequence.AddStartSequenceListener(cutsceneTrigger);

            // The first requirement of blackboard type with a non-empty, existing variable is
            // returned. Completing the linked foxhole level then sets that variable through
            // SendCompletionTriggers.
            for (int i = 0; i < finalCutsceneSequence.GameProgressRequirementCount; i++)
            {
                GameProgressRequirement requirement = finalCutsceneSequence.GetProgressRequirement(i);
                if (requirement.RequirementType != GameProgressRequirement.GameProgressRequirementType.Blackboard ||
                    string.IsNullOrEmpty(requirement.RequiredBlackboardString) ||
                    !requirement.RequiredBlackboardStringExists)
                {
                    continue;
                }

                blackboardVariable = requirement.RequiredBlackboardString;
                break;
            }
        }

        [SerializeField] private List<MonoBehaviour> _componentsToTurnOn = new List<MonoBehaviour>();
        [SerializeField] private List<GameObject> _gameObjectsToTurnOn = new List<GameObject>();
        [SerializeField] private List<GameObject> _shamrockVisuals = new List<GameObject>();
        [SerializeField] private bool _unlockByShamrockCount = false;
        [SerializeField] private int _numShamrocksRequired = 0;
        [SerializeField] private GameObject _portal = null;
        [SerializeField, SharedTrigger(VisualLinkType.Trigger, false)] private string _unlockTrigger = null;
        [SerializeField] private GameObject _shamrockUnlockSequence = null;
        [SerializeField] private GameObject _directUnlockSequence = null;
        [SerializeField] private GameObject _lastDoorRevealSequence = null;
        [SerializeField] private TextMeshPro _levelText = null;

        private int _numShamrocksInLevel = 0;

        /// <summary>
        /// Set from the level stats, or by forcing, in UpdateUnlockState, and also set by
        /// HandleDirectUnlock.
        /// </summary>
        private bool _isUnlocked;
        /// <summary>
        /// True once the shamrock total reaches the requirement on a boss or foxhole door; it
        /// decides whether the unlock triggerer is shown.
        /// </summary>
        private bool _canBeUnlocked;
        /// <summary>
        /// Set by the first unlock trigger, after which OnUnlockTrigger ignores later ones.
        /// </summary>
        private bool _unlockInteractionHappened;

        [SerializeField] private Animator _animator = null;
        [SerializeField] private GameObject _lockedContent = null;
        [SerializeField] private GameObject _unlockTriggerer = null;
        [SerializeField] private TextMeshPro _progressText = null;
        [SerializeField] private EffectData _unlockEffect = null;
        [SerializeField] private Transform _exitAnchor = null;
        [SerializeField] private EffectData _shamrockBloopInEffect = null;
        [SerializeField] private GameObject _glowBeacon = null;
        [SerializeField] private GameObject _coinSwoosh = null;

        [SerializeField] private string _blackboardVariableOnComplete = null;
        [SerializeField] private string _cutsceneTriggerOnComplete = null;

        private SuperLuckyLevelStats _levelStats = null;
        private SuperLuckyRecordManager.LevelInfo _recordLevelInfo = null;

        private RegionInfo _regionInfo = null;
        private LevelInfo _levelInfo = null;

        /// <summary>
        /// Total shamrocks collected in the game, refreshed only while the door is locked.
        /// </summary>
        private int _totalShamrocks = 0;

        /// <summary>
        /// Guards UnlockLevel so that its effects run once.
        /// </summary>
        private bool _didUnlock;

        private DoorInfo _nextDoor;
        private AutoSignSender _autoSignSender = null;

        private void Start()
        {
            // _autoSignSender is null before this line, so any UpdateUnlockState call made earlier
            // skips the sign text.
            _autoSignSender = this.EnsureComponent<AutoSignSender>();

            // An earlier UnlockLevel call may have returned early while the object was inactive.
            // The object is active now, so this call completes the unlock, and _didUnlock makes it
            // a no-op if the unlock already ran.
            if (_isUnlocked)
            {
                if (_lockedContent != null)
                {
                    _lockedContent.SetActive(false);
                }
                UnlockLevel(false);
            }
            else
            {
                if (_nextDoor != null &&
                    _progressText != null)
                {
                    _progressText.transform.parent.gameObject.SetActive(false);
                }

                if (_animator != null)
                {
                    _animator.SetTrigger("Idle");
                }
            }
            SharedTrigger.Listen(this, OnUnlockTrigger, _unlockTrigger);
        }

        private void OnUnlockTrigger()
        {
            if (_unlockInteractionHappened)
            {
                return;
            }
            _unlockInteractionHappened = true;
            // Passes causedByPlayer as true, so UnlockLevel plays the shamrock unlock sequence
            // rather than the plain open animation.
            TryUnlockLevel(_regionInfo, _levelInfo, false, true);
        }

        public void TryUnlockLevel(RegionInfo regionInfo, LevelInfo levelInfo, bool forceUnlock = false, bool causedByPlayer = false)
        {
            UpdateUnlockState(regionInfo, levelInfo, forceUnlock);
            if (_isUnlocked)
            {
                UnlockLevel(causedByPlayer);
            }
        }

        private void UpdateUnlockState(RegionInfo regionInfo, LevelInfo levelInfo, bool forceUnlock = false)
        {
            _regionInfo = regionInfo;
            _levelInfo = levelInfo;

            if (_autoSignSender != null && 
                _levelInfo != null && 
                !_levelInfo.IsBoss)
            {
                _autoSignSender.TrySendAutoText(_levelInfo.LocalizationKey);
            }

            UpdateInfo(levelInfo);

            if (!_isUnlocked)
            {
                _totalShamrocks = HubDoorsManager.Instance != null ? HubDoorsManager.Instance.GetTotalCollectedShamrocksInGame() : 0;
            }

            if (forceUnlock)
            {
                _isUnlocked = true;
            }
            else if (_unlockByShamrockCount)
            {
                bool isFoxhole = GetComponent<FoxHole>() != null;

                // Boss and foxhole doors become unlockable at the threshold, but only foxholes
                // save the unlock right away; a boss door saves it only after the unlock trigger.
                // Example: 10 required, 12 collected, boss door, no trigger yet: _canBeUnlocked is
                // true but the stats stay locked, so the triggerer is shown and the progress text
                // reads "10". Other doors with this flag take their state from the saved stats
                // alone.
                if (_totalShamrocks >= _numShamrocksRequired)
                {
                    if (_levelInfo.IsBoss || isFoxhole)
                    {
                        _canBeUnlocked = true;
                        if (_unlockInteractionHappened || isFoxhole)
                        {
                            _levelStats.LevelUnlocked.SetValue(1.0f);
                        }
                    }
                }

                _isUnlocked = _levelStats.IsLevelUnlocked();

                if (_unlockTriggerer != null)
                {
                    _unlockTriggerer.SetActive(_canBeUnlocked && !_isUnlocked);
                }

                if (!_isUnlocked &&
                    _progressText != null)
                {
                    _progressText.text = string.Format("{0}", _numShamrocksRequired);
                }
            }
            else
            {
                _isUnlocked = _levelStats.IsLevelUnlocked();
            }

            if (_isUnlocked)
            {
                if (_glowBeacon != null)
                {
                    // The beacon marks an unlocked level that has not been completed yet.
                    _glowBeacon.SetActive(!_recordLevelInfo.LevelStats.WasLevelComplete());
                }

                // The instant unlock animation is used only right after a scene load.
                if (_animator != null &&
                    GameConfiguration.HasJustLoadedScene)
                {
                    _animator.SetTrigger("LevelGatewayUnlockInstant");
                }
            }
        }

        private void EnableSetComponents()
        {
            foreach (var component in _componentsToTurnOn)
            {
                if(component != null)
                {
                    component.enabled = true;
                }
            }
            foreach (var gameObject in _gameObjectsToTurnOn)
            {
                if (gameObject != null)
                {
                    gameObject.SetActive(true);
                }
            }
        }

        private void UnlockLevel(bool causedByPlayer)
        {
            // Runs once, and only while the object is active. An early return happens before
            // _didUnlock is set, which lets a later call retry.
            if(_didUnlock ||
                !gameObject.activeInHierarchy)
            {
                return;
            }
            _didUnlock = true;

            if (_unlockTriggerer != null)
            {
                _unlockTriggerer.SetActive(false);
            }

            // Writes and saves only when the stats are not already unlocked.
            if (!_levelStats.IsLevelUnlocked())
            {
                _levelStats.LevelUnlocked.SetValue(1.0f);
                SuperLuckyRecordManager.Instance.DoDelayedSave();
            }

            if (causedByPlayer)
            {
                if (_shamrockUnlockSequence != null)
                {
                    _shamrockUnlockSequence.SetActive(true);
                }
            }
            else
            {
                if (_lockedContent != null)
                {
                    _lockedContent.SetActive(false);
                }
                if (_animator != null)
                {
                    _animator.SetTrigger("LevelGatewayOpen");
                }
            }

            EnableSetComponents();
        }

        private void UpdateInfo(LevelInfo levelInfo)
        {
            if (_portal != null)
            {
                LoadLevelSequence sequence = _portal.GetComponent<LoadLevelSequence>();
                FoxHole foxhole = _portal.GetComponent<FoxHole>();

                if (sequence != null)
                {
                    // Points the portal's level load or foxhole target at this level's scene.
                    sequence.TransitionToLevel = levelInfo.Scene;
                }

                if (foxhole != null)
                {
                    foxhole.TargetLevel = levelInfo.Scene;
                }
            }


            if (_levelText != null)
            {
                _levelText.text = levelInfo.GetLocalizedName();
            }

            ShowPreLevelScreen preScreen = GetComponentInChildren<ShowPreLevelScreen>();
            if (preScreen != null)
            {
                preScreen.UpdatePreScreenLevelString(levelInfo.Scene);
            }

            // Creates the level record if none exists, so doors for levels not yet visited still
            // get stats.
            _recordLevelInfo = SuperLuckyRecordManager.Instance.GetOrCreateLevelInfo(levelInfo.Scene);
            _levelStats = _recordLevelInfo.LevelStats;

            _numShamrocksInLevel = levelInfo.NumberOfShamrocksInLevel;
            UpdateShamrockVisuals();
        }

        /// <summary>
        /// Draws the editor link for the unlock trigger.
        /// </summary>
        private void OnDrawGizmos()
        {
            VisualLinkManager.DrawInputTrigger(_unlockTrigger, this);
        }
    }
}
