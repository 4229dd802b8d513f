/*
 * Switches renderers on and off so that only what is listed for the sample points nearest the main
 * camera is shown. VisibilityDataList holds these points, which the forward scan relies on being
 * ordered by z, and _indexLookup maps each z section to a point where the scan starts. Each frame
 * Update picks up to five nearest points. Only when that choice changes does it collect their
 * renderers and objects, switch off what was shown before but is no longer wanted, and switch on
 * the rest. Start must run before Update, since it creates the renderer cache and marks every
 * tracked item as currently shown.
 */
using UnityEngine;
using System;
using System.Collections.Generic;
using Melbetix.Unity.Debug;

/// <summary>
/// One sample point: when it is among those chosen as nearest the camera, its Renderers and Objects
/// are switched on.
/// </summary>
[Serializable]
public class VisibilityData
{
    public Vector3 Position;
    public Renderer[] Renderers;
    public GameObject[] Objects;
}

public class VisibilityRegionManager : MonoBehaviour
{
    /// <summary>
    /// Assigned only in Awake, by the first instance that passes both checks.
    /// </summary>
    private static VisibilityRegionManager _instance;
    /// <summary>
    /// Singleton access for the VisibilityRegionManager script.
    /// </summary>
    public static VisibilityRegionManager Instance
    {
        get { return _instance; }
    }

    /// <summary>
    /// Everything that may be toggled; Start treats all of it as shown, so the first change of
    /// chosen points switches off whatever the new points do not list.
    /// </summary>
    [SerializeField]
    public Renderer[] TrackedRenderers;
    [SerializeField]
    public GameObject[] TrackedObjects;
    [SerializeField]
    public List<VisibilityData> VisibilityDataList;

    public Dictionary<int, Renderer[]> _rendererLookup; // Dynamic renderers list, we store the original list of renderers to make sure enabled = false matches up.
    /// <summary>
    /// Indexed by z section, as computed by GetLookupIndex less one; each value is an index into
    /// VisibilityDataList after which the nearest-point scan begins.
    /// </summary>
    [SerializeField]
    private int[] _indexLookup;

    /// <summary>
    /// Upper bound on points chosen per frame, and the size of the scratch array in
    /// GetClosestRendererLists.
    /// </summary>
    public readonly int CLOSEST_NEEDED = 5;
    /// <summary>
    /// Width in z of one lookup section, and also how far ahead of the camera in z the scan goes
    /// before it stops.
    /// </summary>
    public readonly float SectionLength = 8f;

    /// <summary>
    /// Targets built by UnionVisibleLists from the newly chosen points.
    /// </summary>
    private HashSet<Renderer> _visibleRendererSet = new HashSet<Renderer>();
    private HashSet<GameObject> _visibleGameObjectSet = new HashSet<GameObject>();

    /// <summary>
    /// Items switched on at the last change; compared against the sets to find what to switch off.
    /// </summary>
    private List<Renderer> _visibleRenderers = new List<Renderer>();
    private List<GameObject> _visibleGameObjects = new List<GameObject>();

    /// <summary>
    /// Reused every frame; the last list holds the points applied at the last change.
    /// </summary>
    private List<VisibilityData> _closestList = new List<VisibilityData>();
    private List<VisibilityData> _lastClosestList = new List<VisibilityData>();

    void Awake()
    {
        // A second instance destroys itself and leaves the existing singleton in place.
        if (_instance != null)
        {
            Destroy(gameObject);
            DebugMelbetix.LogError("Duped Visibility Manager.");
            return;
        }

        // When SceneUtility.IsBuiltScene is false the manager removes itself and never sets the
        // singleton.
        if (!SceneUtility.IsBuiltScene())
        {
            Destroy(gameObject);
            return;
        }

        _instance = this;
    }

    void Start()
    {
        // Must exist before Update reaches EnableDynamic.
        _rendererLookup = new Dictionary<int, Renderer[]>();

        AddAllVisible();
    }

    /// <summary>
    /// Fills both the sets and the lists, so nothing tracked counts as hidden yet.
    /// </summary>
    private void AddAllVisible()
    {
        _visibleRenderers.Clear();
        for (int i = 0; i < TrackedRenderers.Length; ++i)
        {
            var r = TrackedRenderers[i];
            _visibleRendererSet.Add(r);
            _visibleRenderers.Add(r);
        }

        _visibleGameObjects.Clear();
        for (int i = 0; i < TrackedObjects.Length; ++i)
        {
            var go = TrackedObjects[i];
            _visibleGameObjectSet.Add(go);
            _visibleGameObjects.Add(go);
        }
    }

    private void SetAllVisible(bool visible)
    {
        for (int i = 0; i < TrackedRenderers.Length; ++i)
        {
            var r = TrackedRenderers[i];
            if (r != null)
            {
                r.enabled = visible;
            }
        }
        
        for (int i = 0; i < TrackedObjects.Length; ++i)
        {
            var go = TrackedObjects[i];
            EnableDynamic(go, true);
        }

        AddAllVisible();
    }

    /// <summary>
    /// The first time an object is seen, it caches by instance ID that object's Renderer components
    /// that are enabled at that moment, and from then on it toggles only those. A renderer that is
    /// off at first sight is never switched on later. Example: an object with three renderers, one
    /// of them off, caches two, and every later call flips just those two.
    /// </summary>
    private void EnableDynamic(GameObject go, bool enabled)
    {
        if (go != null)
        {
            Renderer[] rends;
            if (!_rendererLookup.TryGetValue(go.GetInstanceID(), out rends))
            {
                rends = go.GetComponents<Renderer>();

                // Some particle systems are disabled to wait until we need them. If they are disabled, we don't want to activate them.
                int count = 0;
                for (int i = 0; i < rends.Length; ++i)
                {
                    var r = rends[i];
                    if (r.enabled)
                        count++;
                }

                Renderer[] filteredRends = new Renderer[count];
                count = 0;
                for (int i = 0; i < rends.Length; ++i)
                {
                    var r = rends[i];
                    if (r.enabled)
                    {
                        filteredRends[count] = r;
                        count++;
                    }
                }
                rends = filteredRends;
                _rendererLookup.Add(go.GetInstanceID(), rends);
            }

            for (int i = 0; i < rends.Length; ++i)
            {
                var r = rends[i];
                if (r != null)
                {
                    r.enabled = enabled;
                }
            }
        }
    }

    /// <summary>
    /// Compares by reference and ignores order: [A, B] equals [B, A], so the same nearest points in
    /// a new order cause no work.
    /// </summary>
    private bool ListsAreEqual(List<VisibilityData> a, List<VisibilityData> b)
    {
        if (a.Count != b.Count)
            return false;

        for(int i = 0; i < a.Count; ++i)
        {
            VisibilityData av = a[i];

            bool containsIt = false;
            for (int j = 0; j < b.Count; ++j)
            {
                containsIt = containsIt || av == b[j];
            }

            if (!containsIt)
                return false;
        }

        return true;
    }

    // Update is called once per frame
    void Update()
    {
        Camera camera = Camera.main;

        if (camera == null)
        {
            return;
        }

        if (VisibilityDataList == null || VisibilityDataList.Count == 0)
        {
            return;
        }

        GetClosestRendererLists(Camera.main.transform.position, _closestList);

        // All toggling happens only when the chosen points change; on an unchanged frame nothing
        // is touched.
        if (!ListsAreEqual(_closestList, _lastClosestList))
        {
            UnionVisibleLists(_closestList);

            // Switches off first and skips anything in the new set, so items kept across the
            // change are never switched off.
            for (int i = 0; i < _visibleRenderers.Count; ++i)
            {
                // Set invisible any we know aren't in the set
                var r = _visibleRenderers[i];
                if (r != null && !_visibleRendererSet.Contains(r))
                {
                    r.enabled = false;
                }
            }

            for (int i = 0; i < _visibleGameObjects.Count; ++i)
            {
                var go = _visibleGameObjects[i];
                if (go != null && !_visibleGameObjectSet.Contains(go))
                {
                    EnableDynamic(go, false);
                }
            }

            // The new sets become the lists that the next change compares against.
            _visibleRenderers.Clear();
            _visibleRenderers.AddRange(_visibleRendererSet);
            for (int i = 0; i < _visibleRenderers.Count; ++i)
            {
                var r = _visibleRenderers[i];
                if (r != null)
                {
                    r.enabled = true;
                }
            }

            _visibleGameObjects.Clear();
            _visibleGameObjects.AddRange(_visibleGameObjectSet);
            for (int i = 0; i < _visibleGameObjects.Count; ++i)
            {
                var go = _visibleGameObjects[i];
                EnableDynamic(go, true);
            }

            // Stored so the next frame can tell whether the choice changed.
            _lastClosestList.Clear();
            _lastClosestList.AddRange(_closestList);
        }
    }

    /// <summary>
    /// Rebuilds both sets from scratch; items shared by several points collapse to one entry, and
    /// null objects are skipped.
    /// </summary>
    private void UnionVisibleLists(List<VisibilityData> list)
    {
        _visibleRendererSet.Clear();
        _visibleGameObjectSet.Clear();
        for (int i = 0; i < list.Count; ++i)
        {
            var data = list[i];
            for (int r = 0; r < data.Renderers.Length; ++r)
            {
                var renderer = data.Renderers[r];
                _visibleRendererSet.Add(renderer);
            }
            for (int r = 0; r < data.Objects.Length; ++r)
            {
                var go = data.Objects[r];
                if (go != null)
                {
                    _visibleGameObjectSet.Add(go);
                }
            }
        }
    }

    /// <summary>
    /// Pairs a point with its squared distance to the camera, for sorting.
    /// </summary>
    internal struct ClosestList
    {
        internal VisibilityData List;
        internal float Distance;

        public ClosestList(VisibilityData list, float dist)
        {
            List = list;
            Distance = dist;
        }
    }

    /// <summary>
    /// Selection sort, ascending by Distance, done in place; for five entries it makes ten
    /// comparisons.
    /// </summary>
    private void Sort(ClosestList[] closest)
    {
        for (int i = 0; i < closest.Length - 1; ++i)
        {
            float minDist = closest[i].Distance;
            int minDistIndex = i;
            for (int j = i + 1; j < closest.Length; ++j)
            {
                if (closest[j].Distance < minDist)
                {
                    minDist = closest[j].Distance;
                    minDistIndex = j;
                }
            }

            if (i != minDistIndex)
            {
                var temp = closest[i];
                closest[i] = closest[minDistIndex];
                closest[minDistIndex] = temp;
            }
        }
    }

    /// <summary>
    /// Picks up to CLOSEST_NEEDED points by squared distance to pos. Example: with the first point
    /// at z 0 and the camera at z 20, the section is 2, one less gives 1, and the scan starts after
    /// index _indexLookup[1]. The first five points fill the array, which is sorted once it is
    /// full. After that, a nearer point replaces the last (farthest) slot and the array is sorted
    /// again. The scan stops after the first point lying more than SectionLength ahead of the
    /// camera in z.
    /// </summary>
    private int GetClosestRendererLists(Vector3 pos, List<VisibilityData> closest)
    {
        closest.Clear();

        if (VisibilityDataList.Count == 0)
        {
            return 0;
        }

        int lookupIndex = GetLookupIndex(pos.z);
        // Going back one section lets points just behind the camera be considered.
        lookupIndex = Mathf.Clamp(lookupIndex - 1, 0, VisibilityDataList.Count - 1);
        int trueIndex = _indexLookup[lookupIndex];

        ClosestList[] closestList = new ClosestList[CLOSEST_NEEDED];
        int lastClosest = CLOSEST_NEEDED - 1;

        for (int i = trueIndex + 1; i < VisibilityDataList.Count; ++i)
        {
            var data = VisibilityDataList[i];
            float distSqr = (data.Position - pos).sqrMagnitude;

            if (closest.Count < CLOSEST_NEEDED)
            {
                closestList[closest.Count] = new ClosestList(data, distSqr);
                closest.Add(data); // Doesn't matter what we add to these, as long as they are the same size.
                if (closest.Count == CLOSEST_NEEDED)
                {
                    Sort(closestList);
                }
            }
            else if (distSqr < closestList[lastClosest].Distance)
            {
                closestList[lastClosest] = new ClosestList(data, distSqr);
                Sort(closestList);
            }

            if (data.Position.z - pos.z > SectionLength)
                break;
        }

        // Replaces the placeholders with the chosen points; when fewer than five were found the
        // array was never sorted, so they stay in scan order, which ListsAreEqual ignores.
        for (int i = 0; i < closest.Count; ++i)
        {
            closest[i] = closestList[i].List;
        }

        return closest.Count;
    }

    /// <summary>
    /// Section of z measured from the first point, clamped to 0 through Count - 1: z 20 with the
    /// first point at z 0 gives floor(20 / 8) = 2, and any z behind the first point gives 0.
    /// </summary>
    public int GetLookupIndex(float z)
    {
        float zDiff = z - VisibilityDataList[0].Position.z;
        int lookupIndex = Mathf.FloorToInt(zDiff / SectionLength);
        lookupIndex = Mathf.Clamp(lookupIndex, 0, VisibilityDataList.Count - 1);
        return lookupIndex;
    }

}
