namespace Melbetix.SuperLucky.UserManagement
{
    // The platform's per-user stats service (distance burrowed, coins collected) that the title screen reads from, if one is registered.
    public interface IUserStatsManager
    {
    }
}
