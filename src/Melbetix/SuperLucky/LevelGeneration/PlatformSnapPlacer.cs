/*
 * DoPlacement seeds Unity's random generator and then walks the regions in order. For each region
 * it draws prefabs from the platform set or the jump set, and snaps each instance's start
 * connector onto the exit left by the piece before, so the chain runs on across region boundaries.
 * A platform with a SubPlatformPlacer is given this placer, and the public
 * AddPlatformToCurrentRegion and ConsumeSinglePlacement act on the region being filled at that
 * moment. DoClutterPlacement is meant to run afterwards, because it picks from the
 * SpawnedPlatforms lists that DoPlacement fills.
 */
using System;
using System.Collections.Generic;
using Melbetix.Unity.Debug;
using UnityEngine;

namespace Melbetix.SuperLucky.LevelGeneration
{
    /// <summary>
    /// Chains platforms end to start, region after region, snapping each new platform's start connector onto the
    /// previous one's end connector; then scatters each region's clutter over the platforms it placed.
    /// </summary>
    public class PlatformSnapPlacer : MonoBehaviour
    {
        /// <summary>
        /// One kind of clutter for a region: Count items are drawn from PrefabSet, and an item that
        /// cannot be placed within _clutterAttempts tries is dropped.
        /// </summary>
        [Serializable]
        public class ClutterSet
        {
            public ObjectSet PrefabSet;
            public int Count;
        }

        /// <summary>
        /// One stretch of the chain. PlatformCount is the number of placements wanted, and
        /// SpawnedPlatforms is rebuilt on every DoPlacement call and is what clutter placement
        /// later picks from.
        /// </summary>
        [Serializable]
        public class PlacementRegion
        {
            public ObjectSet PlatformSet;
            public ObjectSet JumpSet;
            /// <summary>
            /// A probability from 0 to 1, tested against Random.value on each try. The region's
            /// first platform never comes from JumpSet, because SpawnedPlatforms is still empty at
            /// that point.
            /// </summary>
            public float JumpChance;
            public int PlatformCount;
            public List<ClutterSet> Clutter = new List<ClutterSet>();
            public List<GameObject> SpawnedPlatforms = new List<GameObject>();
        }

        [SerializeField]
        private List<PlacementRegion> _placementRegions = new List<PlacementRegion>();

        [SerializeField, Tooltip("Tries to place a clutter item before giving up on it.")]
        private int _clutterAttempts = 5;

        /// <summary>
        /// Set only while DoPlacement runs; outside it, AddPlatformToCurrentRegion does nothing.
        /// </summary>
        private PlacementRegion _currentRegion;
        /// <summary>
        /// Counts down toward zero; going below zero still ends the region's loop.
        /// </summary>
        private int _remainingPlacements;
        /// <summary>
        /// Where the next platform's start is snapped: this placer's transform at first, then each
        /// placed platform's end connector, carried over from one region into the next.
        /// </summary>
        private Transform _lastExit;

        public List<PlacementRegion> PlacementRegions
        {
            get { return _placementRegions; }
        }

        public int Seed { get; set; }

        public void AddPlatformToCurrentRegion(GameObject platform)
        {
            if (_currentRegion == null || platform == null)
                return;
            _currentRegion.SpawnedPlatforms.Add(platform);
            var meta = platform.GetComponent<SpawnedObjectMeta>();
            if (meta != null)
                meta.SetRegion(_currentRegion);
        }

        /// <summary>
        /// Public so a SubPlatformPlacer handed this placer can count its own pieces; PlaceNext
        /// calls it itself only for platforms without a sub placer.
        /// </summary>
        public void ConsumeSinglePlacement()
        {
            _remainingPlacements--;
        }

        public void DoPlacement()
        {
            // Reseeding here makes the random draws that follow start from the same state for the
            // same Seed.
            UnityEngine.Random.InitState(Seed);
            _lastExit = transform;
            foreach (var region in _placementRegions)
            {
                _currentRegion = region;
                region.SpawnedPlatforms.Clear();
                ObjectSet.Prepare(ref region.PlatformSet);
                ObjectSet.Prepare(ref region.JumpSet);
                _remainingPlacements = region.PlatformCount;
                // Failures also end a region, so a set that keeps failing cannot loop forever.
                // With PlatformCount 4, the region stops after 4 consumed placements or 4 failed
                // tries, whichever comes first.
                int failures = 0;
                while (_remainingPlacements > 0 && failures < region.PlatformCount)
                {
                    bool jump = region.JumpSet != null && region.SpawnedPlatforms.Count > 0 && UnityEngine.Random.value < region.JumpChance;
                    var set = jump ? region.JumpSet : region.PlatformSet;
                    // set can only be null when PlatformSet is, because a jump requires JumpSet;
                    // each such try counts as a failure.
                    if (set == null || !PlaceNext(set.GetPrefab()))
                        failures++;
                }
            }
            // Cleared so later calls to AddPlatformToCurrentRegion are ignored until the next
            // DoPlacement.
            _currentRegion = null;
        }

        bool PlaceNext(GameObject prefab)
        {
            if (prefab == null)
                return false;
            var instance = Instantiate(prefab);
            instance.name = prefab.name;
            // Passing true keeps the instance's world pose while it is parented, before it is
            // snapped into place.
            instance.transform.SetParent(transform, true);
            var meta = instance.GetComponent<SpawnedObjectMeta>();
            // Without meta data or a start connector, the instance's own transform is treated as
            // its start.
            Transform start = meta != null && meta.StartConnector != null ? meta.StartConnector : instance.transform;
            SnapEdge.Snap(instance.transform, _lastExit.position, _lastExit.rotation, start.position, start.rotation);

            var subPlacer = instance.GetComponent<SubPlatformPlacer>();
            if (subPlacer != null && meta != null && meta.StartConnector != null && meta.EndConnector != null)
            {
                var entrance = meta.StartConnector.GetComponent<SnapEdge>();
                var exit = meta.EndConnector.GetComponent<SnapEdge>();
                // A missing SnapEdge on either connector fails the same way as a refused
                // TryPlacement. The instance is destroyed, the caller counts a failure, and
                // _lastExit stays put, so the next try snaps onto the same exit.
                if (entrance == null || exit == null || !subPlacer.TryPlacement(this, entrance, exit))
                {
                    DebugMelbetix.LogErrorFormat("Failed to place {0}", instance.name);
                    Destroy(instance);
                    return false;
                }
            }
            else
            {
                ConsumeSinglePlacement();
            }
            AddPlatformToCurrentRegion(instance);
            // The end connector becomes the next exit; without one, the next platform snaps onto
            // this platform's origin.
            _lastExit = meta != null && meta.EndConnector != null ? meta.EndConnector : instance.transform;
            return true;
        }

        static GameObject AnyPlatform(PlacementRegion region)
        {
            // Range with int bounds excludes the upper bound, so every index of the list can come
            // out; callers check that the list is not empty first.
            return region.SpawnedPlatforms[UnityEngine.Random.Range(0, region.SpawnedPlatforms.Count)];
        }

        public void DoClutterPlacement()
        {
            foreach (var region in _placementRegions)
            {
                // Regions that DoPlacement has not filled are skipped, which also keeps
                // AnyPlatform from drawing from an empty list.
                if (region.SpawnedPlatforms.Count == 0)
                    continue;
                foreach (var clutter in region.Clutter)
                {
                    if (clutter == null || clutter.PrefabSet == null)
                        continue;
                    for (int i = 0; i < clutter.Count; ++i)
                    {
                        var prefab = clutter.PrefabSet.GetPrefab();
                        if (prefab == null)
                            continue;
                        var instance = Instantiate(prefab);
                        instance.name = prefab.name;
                        var placer = instance.GetComponent<SubObjectPlacer>();
                        // An item without a SubObjectPlacer counts as placed at once and is moved
                        // to the position of a random platform of the region. An item with a
                        // placer gets up to _clutterAttempts tries, each on a platform drawn
                        // afresh.
                        bool placed = placer == null;
                        for (int attempt = 0; !placed && attempt < _clutterAttempts; ++attempt)
                            placed = placer.TryPlacement(AnyPlatform(region));
                        if (placer == null)
                            instance.transform.position = AnyPlatform(region).transform.position;
                        // An item that no attempt could place is destroyed, so clutter.Count is an
                        // upper bound on the items left in the level.
                        if (!placed)
                            Destroy(instance);
                    }
                }
            }
        }
    }
}
