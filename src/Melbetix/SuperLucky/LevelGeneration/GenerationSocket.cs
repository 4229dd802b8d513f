/*
 * Holds the inspector settings for one generation socket and exposes them read-only. Slot starts
 * null and is assigned from outside through SetSlot. RandomizeForSlot passes the selection and the
 * current Slot to every SocketDataRandomizer on the same object. SetSlot should therefore come
 * before RandomizeForSlot, or the randomizers receive a null slot. Platform, placement and jump
 * sources may each be a single prefab or an ObjectSet.
 */
using UnityEngine;

namespace Melbetix.SuperLucky.LevelGeneration
{
    public class GenerationSocket : MonoBehaviour
    {
        [SerializeField]
        private string _typeID = null;

        [SerializeField]
        private string _categoryID = null;

        [SerializeField, Tooltip("Platform override for this socket. Can be a single prefab or an ObjectSet.")]
        private GameObject _platforms = null;

        [SerializeField, Tooltip("Placement items for this socket. Can be single prefab or an ObjectSet.")]
        private GameObject _placementItems = null;

        [SerializeField, Tooltip("Jumps to use for this socket. Can be single prefab or ObjectSet.")]
        private GameObject _jumps = null;

        [SerializeField, Range(0, 1), Tooltip("Chance that any given platform connector will be a jump.")]
        private float _chanceForJump = 0;

        [SerializeField]
        private int _difficultyScore = 0;

        [SerializeField, Tooltip("Leave 0 for random. If specified, this represents the number of Platforms that can spawn from this socket (if platforms are provided), otherwise the number is randomized based on the generation settings.")]
        private int _platformCount = 0;

        [SerializeField, Tooltip("Leave 0 for random. If specified, this represents the number of PlacementItems that can spawn from this socket, otherwise the number is randomized based on the generation settings.")]
        private int _spawnCount = 0;

        [SerializeField, Tooltip("Number of tickets counting towards picking this generation socket.")]
        private int _tickets = 100;

        public string TypeID => _typeID;

        public string CategoryID => _categoryID;

        public GameObject Platforms => _platforms;

        public GameObject PlacementItems => _placementItems;

        public GameObject Jumps => _jumps;

        public float ChanceForJump => _chanceForJump;

        public int DifficultyScore => _difficultyScore;

        public int PlatformCount => _platformCount;

        public int SpawnCount => _spawnCount;

        public int Tickets => _tickets;

        /// <summary>
        /// Stays null until SetSlot is called. Nothing here validates the value.
        /// </summary>
        public string Slot { get; private set; }

        public void SetSlot(string slot)
        {
            Slot = slot;
        }

        public void RandomizeForSlot(GenerationSelection selection)
        {
            // Randomizers run in the order GetComponents returns them. Each one sees the same
            // selection and slot.
            var randomizers = GetComponents<SocketDataRandomizer>();

            for (var i = 0; i < randomizers.Length; i++)
            {
                var randomizer = randomizers[i];

                randomizer.Randomize(selection, Slot);
            }
        }
    }
}
