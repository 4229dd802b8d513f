/*
 * Runs a special-coin collection mode on top of the base mode controller. Each level start clears
 * the segment flag on first entry and starts a completion check, which falls back to the base
 * start logic (the intro UI) when the check returns false. On player death it sets a checkpoint
 * here and filters special-coin resettables instead of restarting. The next mode unlocks only when
 * the last run's coin count reaches CoinsPerLevel.
 */
using UnityEngine;
using System.Collections;
using Melbetix.SuperLucky.Gameplay.Player;
using Melbetix.SuperLucky.Gameplay.Pickups;

public class RedCoinModeController : GameModeController
{
    #region Unlocking events

    /// <summary>
    /// Compared with the record's LastCollectedSpecial: 25 or more unlocks the next mode, 24 does
    /// not.
    /// </summary>
    public const int CoinsPerLevel = 25;

    #endregion

    #region Private variables

    private bool _completedSegment;

    #endregion

    #region Public interface

    /// <summary>
    /// The checkpoint call runs as a side effect every time this is asked.
    /// </summary>
    public override bool RestartLevelOnPlayerDeath()
    {
        HACKCheckpointFilter();

        return false;
    }

    /// <summary>
    /// The base start is reached only through CheckForCompletion, after the check returns false.
    /// </summary>
    public override void OnLevelStart()
    {
        if (_justEntered)
        {
            _completedSegment = false;
        }

        StartCoroutine(CheckForCompletion());
    }

    public override void OnLevelComplete(LevelProgressionRecord record)
    {
        if (Game.ActiveMode != this)
            return;

        // Mode's now done
        if (record.LastCollectedSpecial >= CoinsPerLevel)
        {
            UnlockNextMode(record);
        }
    }

    public override void AfterPageLoaded(LevelProgressionRecord record, GameObject buttonObject)
    {
        if (buttonObject == null)
            return;

        var uiButton = buttonObject.GetComponent<UIGameModeButton>();
        if (uiButton == null || uiButton.ContentObject == null)
            return;

        // Update UI
        var scoreData = StaticData.Get<ScoreScreenData>();
        // With no level to show, neither the locked count nor the score text is refreshed.
        if (scoreData.LevelToShow == null)
            return;

        if (uiButton.LockedContentObject != null)
        {
            var coinCountController = uiButton.LockedContentObject.GetComponent<UISetObjectCountToKeyCount>();
            if (coinCountController != null)
            {
                coinCountController.Refresh(scoreData.LevelName, record);
            }
        }

        if (uiButton.ContentObject != null)
        {
            var textProxy = uiButton.ContentObject.GetComponent<UITextProxy>();
            if (textProxy != null)
            {
                // Shows the best count across runs, not the last-run count used for unlocking.
                textProxy.Text = record.MaximumCollectedSpecial.ToString();
            }
        }
    }
    
    public bool OnCollectSpecialCoin(Transform t)
    {
        return DoCompletionCheck();
    }

    private IEnumerator CheckForCompletion(float timeToWait = 0)
    {
        if (timeToWait > 0)
            yield return new WaitForSeconds(timeToWait);

        if (!DoCompletionCheck())
        {
            base.OnLevelStart();
        }
    }

    private bool DoCompletionCheck()
    {
        return false;
    }
    
    public override bool CanContinueToNextLevel()
    {
        // Reads live world state, so the answer changes as coins are picked up.
        return WorldPickup.CalculateSpecialCoinsRemaining() <= 0;
    }

    public void HACKCheckpointFilter()
    {
        CheckpointManager.MarkCheckpoint(transform.position, true);
        CheckpointManager.ExitOverride = null;
        CheckpointManager.ClearExitPosition();

        // Remove all special coins
        CheckpointManager.FilterResettables(key => key.Contains("SpecialCoin"));
    }

    public bool ForceShowVictorySequenceIfComplete()
    {
        return false;
    }

    #endregion
}
