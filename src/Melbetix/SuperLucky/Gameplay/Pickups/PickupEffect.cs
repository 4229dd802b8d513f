// What collecting a WorldPickup does for the player.
namespace Melbetix.SuperLucky.Gameplay.Pickups
{
    public enum PickupEffect
    {
        AddCoin,
        AddSpecialCoin,
        AddEnergy,
        AddHealth,
        AddLife,
        AddScore,
        AddShimmer,
        AddCompanion,
        CompleteLevelObjective,
        CollectVRPower,
        FoxBerry,
        MineCartBoost
    }
}
