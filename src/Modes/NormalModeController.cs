/*
 * A story mode that opens when the level record is unlocked or the allTheKeys config flag is set,
 * and keeps the level's high and last scores in the record under its two keys. OnLevelComplete
 * saves the scores, unlocks the next mode and raises _achievedHighScore on a new best.
 * OnPageLoaded shows the stored scores on the mode button, and ChoreographyReady later clears that
 * flag and queues the button's high-score routine.
 */
using Melbetix.Unity.Config;
using UnityEngine;

public class NormalModeController : GameModeController
{
    #region Unlocking events

    public const string HighScoreKey = "normal_high_score";
    public const string LastScoreKey = "normal_last_score";

    private bool _achievedHighScore;

    #endregion

    #region Designer properties

    public string BaseText = "Story";

    #endregion

    public override bool IsUnlocked(LevelProgressionRecord record)
    {
        return record.Unlocked ||
            ConfigUtility.IsBoolSet("allTheKeys");
    }

    public override void OnPageLoaded(LevelProgressionRecord record, GameObject buttonObject)
    {
        if (buttonObject == null)
            return;

        var buttonController = buttonObject.GetComponent<UIGameModeButton>();
        if (buttonController == null)
            return;

        if (buttonController.ContentObject == null)
            return;

        var normalModeController = buttonController.ContentObject.GetComponent<UINormalModeContent>();
        if (normalModeController != null)
        {
            // Missing keys read as 0, so a level never finished shows zeros.
            normalModeController.HighScore = record.GetValue<int>(HighScoreKey, 0);
            normalModeController.CurrentScore = record.GetValue<int>(LastScoreKey, 0);
            normalModeController.Refresh();
        }
    }

    public override void ChoreographyReady(LevelProgressionRecord record, GameObject buttonObject)
    {
        if (!_achievedHighScore)
            return;

        // Cleared before the checks below, so each new best queues the routine at most once.
        _achievedHighScore = false;

        // After a new best, LastScore equals HighScore and passes this check; a HighScore of 0 is
        // skipped.
        if (record.LastScore < record.HighScore || record.HighScore == 0)
            return;

        if (buttonObject == null)
            return;

        var buttonController = buttonObject.GetComponent<UIGameModeButton>();
        if (buttonController == null)
            return;

        if (buttonController.ContentObject == null)
            return;

        var normalModeController = buttonController.ContentObject.GetComponent<UINormalModeContent>();
        if (normalModeController != null)
        {
            ChoreographyController.AddLast(normalModeController.HighScoreRoutine, buttonObject.transform);
        }
    }

    public override void OnLevelComplete(LevelProgressionRecord record)
    {
        // Mode's now done -- just update scores and then complete
        if (record.LastScore > record.HighScore)
        {
            record.HighScore = record.LastScore;
            _achievedHighScore = true;
        }

        // Both keys are written on every completion, so the last score updates even without a new
        // best.
        record.SetValue(HighScoreKey, record.HighScore);
        record.SetValue(LastScoreKey, record.LastScore);

        UnlockNextMode(record);
    }
}
