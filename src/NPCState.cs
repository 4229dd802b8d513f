// What an NPC is doing as far as its health goes: alive (the default), stunned, dying (playing its death), dead.
public enum NPCState
{
    Alive,
    Stunned,
    /// <summary>
    /// TriggerStatEvent's NPCDeath fires on this state.
    /// </summary>
    Dying,
    Dead
}
