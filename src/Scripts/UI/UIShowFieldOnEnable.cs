/*
 * On each enable, writes into Text one value chosen by Type. This is the coin count (or the
 * special-coin tally text under the red coin mode), the total lives, the current score or the
 * current level's display name.
 */
using TMPro;
using UnityEngine;
using Melbetix.SuperLucky.Gameplay.Pickups;
using Melbetix.SuperLucky.Records;
using Melbetix.SuperLucky.WorldMap;
using Melbetix.Unity.Config;

public class UIShowFieldOnEnable : MonoBehaviour
{
    public FieldType Type;
    public TextMeshPro Text;

    private void OnEnable()
    {
        // Nothing, and any Type value the switch does not handle, leaves this placeholder string
        // in the text.
        string message = "Nada";

        switch (Type)
        {
            case FieldType.Nothing:

                break;

            case FieldType.Shimmers:

                // Under the red coin mode, the shimmer field shows the tally text built with
                // argument 4 instead of the level's total coins.
                if (Game.ActiveMode is RedCoinModeController)
                {
                    message = WorldPickup.CalculateSpecialCoinTallyText(4);
                }
                else
                {
                    message = SuperLuckyRecordManager.Instance.LevelStats.TotalCoins.ToString();
                }

                break;

            case FieldType.Lives:

                message = SuperLuckyRecordManager.Instance.ProfileStats.TotalLives.ToString();

                break;

            case FieldType.Score:

                message = Score.CurrentScore.ToString();
                break;

            case FieldType.LevelName:
                var wmm = TypeRegistry.Resolve<IWorldMapManager>();
                message = wmm.GetCurrentLevelDisplayName();
                break;
        }

        Text.text = message;
    }

    public enum FieldType
    {
        Nothing,
        Shimmers,
        Lives,
        Score,
        LevelName
    }
}
