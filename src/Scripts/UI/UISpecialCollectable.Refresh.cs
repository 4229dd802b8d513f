using UnityEngine;

public partial class UISpecialCollectable
{
    // Shows the collectable as the records have it: collected in the level shown (CheckLevelData), else in the profile.
    public void Refresh()
    {
        ScoreScreenData data = StaticData.Get<ScoreScreenData>();
        if (CheckLevelData)
        {
            ShouldBeActive = data.LevelToShow != null && data.LevelToShow.HasCollectedItem(CollectableName);
        }
        else
        {
            ShouldBeActive = data.ActiveSaveFile != null && data.ActiveSaveFile.HasCollectedItem(CollectableName);
        }
        ForceState(ShouldBeActive);
    }
}
