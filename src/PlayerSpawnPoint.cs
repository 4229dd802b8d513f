using UnityEngine;

// Where the player appears in a level; GameHook remembers which way the player faced when it spawned.
public class PlayerSpawnPoint : MonoBehaviour
{
    public enum SpawnPointDirection
    {
        Forward,
        Backward
    }
}
