/*
 * Holds a target and a current GameMode, with the instance taken from StaticData.Get.
 */
using Melbetix.SuperLucky.Gameplay.Player;
using UnityEngine;

public class GameModeInfo
{
    public GameMode TargetMode;
    public GameMode CurrentMode;
    
    public static GameModeInfo Instance
    {
        get { return StaticData.Get<GameModeInfo>(); }
    }
}
