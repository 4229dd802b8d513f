/*
 * Places threats along a finished level. When sockets are selected, it builds a weighted lottery
 * of threat sockets and their object sets. When platforms are finished, it generates sorted spawn
 * ratios in 0..1 and walks the platforms in order. Each ratio is spent on the first platform whose
 * normalised position passes it, with one threat drawn from the lottery. Threats are spread by
 * first forming clusters of several threats close together and then filling the rest with single
 * threats.
 */
using System;
using System.Collections.Generic;
using UnityEngine;

namespace Melbetix.SuperLucky.LevelGeneration
{
    public class ThreatClusterGenerator : LevelGenerationOperation
    {
        [SerializeField, Tooltip("Runs a quick cluster generation for debugging. Only used in editor for gizmo drawing.")]
        bool _testCluster;

        /// <summary>
        /// Ratios from the last editor test run, kept only so OnDrawGizmos can draw them.
        /// </summary>
        List<float> _testPoints;

        /// <summary>
        /// Stays null until OnSocketsSelected runs, and is set back to null when no socket
        /// qualifies; OnPlatformsFinished does nothing while it is null.
        /// </summary>
        Lottery<ObjectSetInfo> _threatLottery;

        /// <summary>
        /// Pairs a socket with its prepared object set, so a spawned threat can be stamped with the
        /// socket's Slot.
        /// </summary>
        class ObjectSetInfo
        {
            public GenerationSocket Socket;
            public ObjectSet Set;
        }

        [SerializeField]
        int _threatsPerLevel = 10;

        [SerializeField]
        int _minClusterSize = 2;

        [SerializeField]
        int _maxClusterSize = 4;

        [SerializeField]
        int _minClusters = 2;

        [SerializeField]
        int _maxClusters = 3;

        [SerializeField, Tooltip("How (ratio) far relative to an even distribution of encounters we can move towards the next encounter.")]
        float _randomSpacing = 0.5f;

        [SerializeField, Tooltip("Minimum cluster spacing as a fraction towards the next potential cluster in an even distribution.")]
        float _minClusterItemSpacingFraction = 0.1f;

        [SerializeField, Tooltip("Maximum cluster spacing as a fraction towards the next potential cluster in an even distribution.")]
        float _maxClusterItemSpacingFraction = 0.2f;

        [SerializeField]
        List<LevelGenerator.SocketMeta> _threatSockets = new List<LevelGenerator.SocketMeta>();

        /// <summary>
        /// Returns _threatsPerLevel ratios in ascending order. Clusters and leftover singles go
        /// into a lottery, each draw gets a base position, and each item after the first in a
        /// cluster is pushed a little further along.
        /// </summary>
        List<float> GenerateSpawns(int seed)
        {
            var clusters = new Lottery<int>();

            int count = _threatsPerLevel;

            // The integer Range has an exclusive upper bound, so the +1 makes _maxClusters
            // reachable.
            int clusterCount = UnityEngine.Random.Range(_minClusters, _maxClusters + 1);

            for(int i = 0; i < clusterCount; i++)
            {
                // Here the bound is not raised by one, so with the defaults 2 and 4 a cluster
                // holds 2 or 3 threats. Capping by count keeps clusters from taking more threats
                // than remain.
                int clusterSize = UnityEngine.Random.Range(_minClusterSize, Mathf.Min(_maxClusterSize, count));

                if(clusterSize <= 0)
                    continue;

                count -= clusterSize;
                clusters.Add(clusterSize, 1);
            }

            // The remaining threats become size-1 entries whose ticket count equals the number
            // left. With 10 threats and clusters of 3 and 2, this adds value 1 with 5 tickets, for
            // 7 tickets in all.
            if(count > 0)
                clusters.Add(1, count);

            var list = new List<float>();

            float unit = 1f / _threatsPerLevel;

            // Taken before drawing, as the denominator for spacing the draws evenly.
            int clusterTotal = clusters.TotalTickets;

            int cluster;

            while(clusters.TryDraw(out cluster, true))
            {
                // The base is 1 minus (tickets left + 1) / total, then jittered by up to
                // ±_randomSpacing units. With 7 tickets and a draw that removes one, the bases run
                // 0, 1/7 … 6/7.
                float ratio = Mathf.Clamp01((1f - ((clusters.TotalTickets + 1) / (float)clusterTotal)) + UnityEngine.Random.Range(-_randomSpacing, _randomSpacing) * unit);

                for(int i = 0; i < cluster; i++)
                {
                    if(i > 0)
                    {
                        // Cluster members step forward by a small fraction of one even slot. With
                        // 10 threats and the defaults, each step is 0.01 to 0.02.
                        ratio += unit * UnityEngine.Random.Range(_minClusterItemSpacingFraction, _maxClusterItemSpacingFraction);

                        // Values past the end are reflected back, so 1.03 becomes 0.97.
                        if(ratio > 1f)
                            ratio = 2f - ratio;
                    }

                    list.Add(ratio);
                }
            }

            // The ascending order is what lets OnPlatformsFinished consume ratios with a single
            // forward index.
            list.Sort();
            return list;
        }

        /// <summary>
        /// Returns true only when a threat was instantiated and placed. Any missing piece or failed
        /// placement returns false, and the created instance is destroyed.
        /// </summary>
        private bool TryThreatPlacement(GameObject platform, float ratioWithinPlatform)
        {
            if(platform == null)
                return false;

            var objectSetInfo = _threatLottery.Draw(false);

            if(objectSetInfo == null)
                return false;

            var objectSet = objectSetInfo.Set;

            if(objectSet == null)
                return false;

            var prefabGameobject = objectSet.GetPrefab();

            if(prefabGameobject == null)
                return false;

            // eek
            var subObj = prefabGameobject.GetComponent<SubObjectPlacer>();

            // Prefabs with a SubObjectPlacer handle their own placement on the platform. The
            // SpawnConstraints path below is not used for them.
            if(subObj != null) // sub objects
            {
                var next = UnityEngine.Object.Instantiate(prefabGameobject).GetComponent<SubObjectPlacer>();
                next.EnsureComponent<SpawnedObjectMeta>().Slot = objectSetInfo.Socket.Slot;

                CellClaimer.ClaimObject(next.gameObject, platform.GetComponent<PlatformCellContainer>());

                var wonk = next.GetComponent<Wonkifier>();

                if(wonk != null)
                    wonk.Wonkify(Wonkifier.WonkPhase.PrePlacement);

                // Pre-placement wonk runs before placement and post-placement wonk only after
                // success, so extensions see the final transform.
                if(next.TryPlacement(platform))
                {
                    if(wonk != null)
                        wonk.Wonkify(Wonkifier.WonkPhase.PostPlacement);

                    return true;
                }

                GameObject.Destroy(next.gameObject);

                return false;
            }

            // Without a SubObjectPlacer, the prefab must carry SpawnConstraints, whose minimum
            // size and cell filter select candidate regions on the platform.
            var constraints = prefabGameobject.GetComponent<SpawnConstraints>();

            if(constraints == null)
                return false;

            var meta = platform.GetComponent<SpawnedObjectMeta>();

            if(meta == null)
                return false;

            var cellContainer = platform.GetComponent<PlatformCellContainer>();

            if(cellContainer == null)
                return false;

            var spawns = cellContainer.GenerateSpawnList(constraints.MinimumSpawnSize.x, constraints.MinimumSpawnSize.z, constraints.FilterCell);

            if(spawns.Count == 0)
                return false;

            var spawn = spawns.RandomSample<PlatformCellContainer.SpawnRegion>();

            if(spawn == null)
                return false;

            // took a spawn that will work, time to spawn and place there
            var instancedGameobject = UnityEngine.Object.Instantiate(prefabGameobject);
            var instancedConstraints = instancedGameobject.GetComponent<SpawnConstraints>();
            instancedGameobject.EnsureComponent<SpawnedObjectMeta>().Slot = objectSetInfo.Socket.Slot;

            var wonkifier = instancedGameobject.GetComponent<Wonkifier>();

            if(wonkifier != null)
                wonkifier.Wonkify(Wonkifier.WonkPhase.PrePlacement);

            // The region is claimed only after PlaceInRegion succeeds, so a failed attempt leaves
            // the platform's cells free.
            if(instancedConstraints.PlaceInRegion(spawn))
            {
                spawn.Claim();
                CellClaimer.ClaimObject(instancedConstraints.gameObject, cellContainer);

                if(wonkifier != null)
                    wonkifier.Wonkify(Wonkifier.WonkPhase.PostPlacement);

                return true;
            }

            UnityEngine.Object.Destroy(instancedGameobject);

            return false;
        }

        /// <summary>
        /// Rebuilds the threat lottery from the sockets configured in _threatSockets. Each entry
        /// keeps its socket's ticket weight, and sockets with no tickets, no value or no prepared
        /// set are skipped.
        /// </summary>
        public override void OnSocketsSelected(LevelGenerator generator)
        {
            _threatLottery = new Lottery<ObjectSetInfo>();

            var sockets = generator.GetSocketLotteryForList(_threatSockets);


            foreach(var item in sockets.EachItem)
            {
                if(item.Tickets <= 0)
                    continue;

                if(item.Value == null)
                    continue;

                var objectSet = generator.GetOrCreateSet(item.Value.PlacementItems);

                // Prepare may replace the set through the ref, so the null test has to come after
                // it.
                ObjectSet.Prepare(ref objectSet);

                if(objectSet == null)
                    continue;

                var info = new ObjectSetInfo
                {
                    Socket = item.Value,
                    Set = objectSet,
                };

                _threatLottery.Add(info, item.Tickets);
            }

            if(_threatLottery.Count == 0)
                _threatLottery = null;
        }

        public override void OnPlatformsFinished(LevelGenerator generator)
        {
            if(_threatLottery == null)
                return;

            var spawnRatios = GenerateSpawns(generator.Seed);

            int spawnIndex = 0;

            // have to compensate for clamped spawns, so can't just use creator.enumPlatforms.count or something..
            int total = generator.PlacedPlatformCount;
            int index = 0;

            foreach(var platform in generator.PlacedPlatforms)
            {
                var cellContainer = platform.GetComponent<PlatformCellContainer>();

                if(cellContainer == null || cellContainer.RowCount == 0)
                    continue;

                // Spreads platforms that have cells over 0..1; with 5 such platforms r is 0, 0.25,
                // 0.5, 0.75 and 1.
                float r = index / (float)(total - 1);
                index++;

                // Every ratio below r is spent on this platform. With ratios 0.1, 0.12 and 0.6,
                // the platform at 0.25 gets two attempts and the one at 0.75 gets one. A failed
                // attempt still uses up its ratio.
                while(r > spawnRatios[spawnIndex])
                {
                    TryThreatPlacement(platform, 0);

                    spawnIndex++;

                    if(spawnIndex >= spawnRatios.Count)
                        break;
                }

                if(spawnIndex >= spawnRatios.Count)
                    break;
            }
        }

        /// <summary>
        /// Ticking _testCluster in the inspector generates one sample set and clears itself. The
        /// ratios are drawn as vertical rays along a 10-unit forward line, going from yellow to red
        /// in order.
        /// </summary>
        void OnDrawGizmos()
        {
            if(_testCluster)
            {
                _testCluster = false;
                _testPoints = GenerateSpawns(DateTime.Now.Millisecond);
            }

            if(_testPoints != null)
            {
                Gizmos.matrix = transform.localToWorldMatrix;
                Gizmos.DrawRay(Vector3.zero, Vector3.forward * 10f);

                for(int i = 0; i < _testPoints.Count; i++)
                {
                    var pt = _testPoints[i];

                    Gizmos.color = new Color(1f, 1f - i / (float)_testPoints.Count, 0f);
                    Gizmos.DrawRay(Vector3.forward * pt * 10f, Vector3.up);
                }
            }
        }
    }

}
