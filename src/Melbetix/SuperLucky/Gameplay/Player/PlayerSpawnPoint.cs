using UnityEngine;

namespace Melbetix.SuperLucky.Gameplay.Player
{
    // Where the player starts a level: at Start it makes the player from its prefab here, facing its way, unless the
    // scene already has a player.
    public class PlayerSpawnPoint : MonoBehaviour
    {
        // Which way the player faces when a level is entered from a door.
        public enum SpawnPointDirection
        {
            Forward,
            Backward
        }

        public GameObject PlayerPrefab;

        public GameObject LastSpawned { get; private set; }

        protected virtual void Start()
        {
            if (PlayerPrefab != null && GameObject.FindWithTag("Player") == null)
            {
                Spawn();
            }
        }

        protected virtual void Spawn()
        {
            LastSpawned = Instantiate(PlayerPrefab, transform.position, transform.rotation);
        }
    }
}
