/*
 * Deals generation sockets out of shuffled decks to fill the snap placer's placement regions, then
 * has the placer build the level. The seed is fixed first, from the crafting menu's persisted data
 * or at random, so every later random draw follows from it. Each region takes one platform card,
 * at most one encounter card and an even share of the collectables. Generation ops are notified in
 * a set order: begin, sockets selected, platforms finished, end.
 */
using System.Collections.Generic;
using Melbetix.Unity.Debug;
using UnityEngine;

namespace Melbetix.SuperLucky.LevelGeneration
{
    /// <summary>
    /// Builds a level by dealing platform and encounter cards (sockets from the card folder) from shuffled decks into
    /// placement regions. The seed and the socket filter come from the level crafting menu when one was chosen there.
    /// </summary>
    public class DeckBasedLevelGenerator : LevelGenerator
    {
        /// <summary>
        /// One dealt card: the socket it came from and the object set drawn from that socket.
        /// </summary>
        public class SetInfo
        {
            public GenerationSocket Socket;
            public ObjectSet Set;
        }

        // What the crafting menu hands over to the generator scene.
        public class PersistedGenerationData
        {
            public int Seed;
            public bool SeedWasSelected;
            public List<string> SocketFilterList;
        }

        [SerializeField]
        private int _seed = 0;
        [SerializeField]
        private string _cardFolder = "LevelGeneration/Sockets";
        [SerializeField]
        private List<string> _platformCategories = new List<string>();
        [SerializeField]
        private List<string> _encounterCategories = new List<string>();
        [SerializeField]
        private PlatformSnapPlacer _placer;
        [SerializeField]
        private ObjectSet _collectableSet;
        [SerializeField]
        private int _collectableSpawnsPerLevel = 20;
        [SerializeField]
        private int _regionCount = 4;
        [SerializeField]
        private int _minRegionPlatformCount = 3;
        [SerializeField]
        private int _maxRegionPlatformCount = 6;

        public PlatformSnapPlacer Placer
        {
            get { return _placer; }
        }

        public override int Seed
        {
            get { return _seed; }
        }

        /// <summary>
        /// Lazy: enumerates the placer's regions as the caller iterates, and yields nothing when no
        /// placer is set.
        /// </summary>
        public override IEnumerable<GameObject> PlacedPlatforms
        {
            get
            {
                if (_placer == null)
                    yield break;
                foreach (var region in _placer.PlacementRegions)
                    foreach (var platform in region.SpawnedPlatforms)
                        yield return platform;
            }
        }

        public override int PlacedPlatformCount
        {
            get
            {
                int result = 0;
                if (_placer != null)
                    foreach (var region in _placer.PlacementRegions)
                        result += region.SpawnedPlatforms.Count;
                return result;
            }
        }

        /// <summary>
        /// Only sockets with a set survive, and a non-empty filter keeps just the sockets whose
        /// GameObject name it lists. Tickets are divided by 100 and floored at 1 before going to
        /// AddCard, so 250 tickets pass 2 and 40 tickets pass 1.
        /// </summary>
        Deck<SetInfo> BuildDeck(SocketLookup lookup, List<string> categories, System.Func<GenerationSocket, GameObject> target, List<string> filter)
        {
            var deck = new Deck<SetInfo>();
            foreach (var item in lookup.GetSetInfoLotteryForCategories(categories, target).EachItem)
            {
                if (item.Value.Set == null)
                    continue;
                if (filter != null && filter.Count > 0 && !filter.Contains(item.Value.Socket.gameObject.name))
                    continue;
                deck.AddCard(item.Value, Mathf.Max(1, item.Tickets / 100));
            }
            deck.Shuffle();
            return deck;
        }

        void DoGeneration()
        {
            // A seed from the menu overrides the serialized one. A seed of 0 then means "pick one
            // at random", and the result is stored so Seed reports the seed actually used.
            var persisted = StaticData.Get<PersistedGenerationData>();
            if (persisted.SeedWasSelected)
                _seed = persisted.Seed;
            if (_seed == 0)
                _seed = Random.Range(int.MinValue, int.MaxValue);
            Random.InitState(_seed);

            if (_placer == null)
            {
                DebugMelbetix.LogError("No Platform placer attached to LevelGenerator!", this);
                return;
            }

            DoGenerationOp((op) => op.OnGenerationBegin(this));
            var lookup = GetComponent<SocketLookup>();
            if (lookup == null)
                lookup = gameObject.AddComponent<SocketLookup>();
            lookup.LoadSockets(_cardFolder);
            var platforms = BuildDeck(lookup, _platformCategories, (socket) => socket.Platforms, persisted.SocketFilterList);
            var encounters = BuildDeck(lookup, _encounterCategories, (socket) => socket.PlacementItems, persisted.SocketFilterList);
            if (platforms.CardCount == 0)
            {
                DebugMelbetix.LogError("FAILED TO PICK ANY PLATFORMS.");
                return;
            }

            // Regions from any earlier placement are dropped before the new ones are added.
            _placer.PlacementRegions.Clear();
            DoGenerationOp((op) => op.OnSocketsSelected(this));
            for (int i = 0; i < _regionCount; ++i)
            {
                SetInfo platform;
                // Running out of platform cards ends the loop early, so fewer than _regionCount
                // regions can be built.
                if (!platforms.TryDraw(out platform))
                    break;
                var region = new PlatformSnapPlacer.PlacementRegion();
                region.PlatformSet = platform.Set;
                region.JumpSet = GetOrCreateSet(platform.Socket.Jumps);
                region.JumpChance = platform.Socket.ChanceForJump;
                // Unity's integer Random.Range excludes its upper bound, so min 3 and max 6 give
                // 3, 4 or 5 platforms.
                region.PlatformCount = platform.Socket.PlatformCount > 0 ? platform.Socket.PlatformCount : Random.Range(_minRegionPlatformCount, _maxRegionPlatformCount);

                SetInfo encounter;
                // Running out of encounter cards leaves the region without an encounter, but it is
                // still built.
                if (encounters.TryDraw(out encounter))
                {
                    // A SpawnCount of 0 falls back to one encounter per platform in the region.
                    region.Clutter.Add(new PlatformSnapPlacer.ClutterSet
                    {
                        PrefabSet = encounter.Set,
                        Count = encounter.Socket.SpawnCount > 0 ? encounter.Socket.SpawnCount : region.PlatformCount
                    });
                }
                // Integer division: 20 spawns over 4 regions puts 5 in each, and 20 over 3 puts 6
                // in each. Any remainder is dropped, and regions that are never built leave their
                // share unspawned.
                region.Clutter.Add(new PlatformSnapPlacer.ClutterSet
                {
                    PrefabSet = _collectableSet,
                    Count = _collectableSpawnsPerLevel / _regionCount
                });
                _placer.PlacementRegions.Add(region);
            }

            _placer.Seed = _seed;
            // Platforms must be placed before clutter, since clutter goes onto the spawned
            // platforms. Ops see the finished platforms in between.
            _placer.DoPlacement();
            DoGenerationOp((op) => op.OnPlatformsFinished(this));
            _placer.DoClutterPlacement();
            DoGenerationOp((op) => op.OnGenerationEnd(this));
        }

        void Start()
        {
            DoGeneration();
        }
    }
}
