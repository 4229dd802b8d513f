/*
 * Lays out MaximumCount icons in a row: the first CurrentCount come from the filled prefab and the
 * rest from the empty prefab, each drawn from its own TrackedPrefabPool. Update compares Center,
 * CurrentCount and MaximumCount with their last seen values and calls Refresh when any differs.
 * Refresh brackets all placement between Begin and End on both pools, and it must not run before
 * Start has created those pools.
 */
using UnityEngine;

public class UIObjectCount : MonoBehaviour
{
    public Vector3               Spacing          = Vector3.right;
    public GameObject            CountPrefab;
    public GameObject            EmptyCountPrefab;
    public Transform             VisualAnchor;
    public bool                  Center;

    public int                   CurrentCount;
    public int                   MaximumCount;

    private Vector3              _currentPosition;
    private bool                 _dirty;
    private bool                 _lastCenter;
    private int                  _lastCurrentCount;
    private int                  _lastMaximumCount;
    private TrackedPrefabPool    _countPool;
    private TrackedPrefabPool    _emptyCountPool;

    public void Refresh()
    {
        // set up
        if (Center)
        {
            // Centring starts half the row's span before the anchor: with Spacing (1,0,0) and
            // MaximumCount 3 the icons land at x = -1, 0 and 1.
            _currentPosition = -Spacing * (MaximumCount - 1) * 0.5f;
        }
        else
        {
            _currentPosition = Vector3.zero;
        }

        // go pools!
        _countPool.Begin();
        _emptyCountPool.Begin();

        // place the icons
        for (int i = 0; i < MaximumCount; ++i)
        {
            DoNextDisplay(i < CurrentCount);
        }

        // release the pools
        _countPool.End();
        _emptyCountPool.End();
    }

    private void DoNextDisplay(bool active)
    {
        // grab an object
        TrackedPrefabPool pool = active ? _countPool : _emptyCountPool;
        GameObject o           = pool.GrabObject();

        // place it
        if (o != null)
        {
            o.transform.SetParent(VisualAnchor != null ? VisualAnchor : transform, false);
            o.transform.localPosition = _currentPosition;
            o.SetActive(true);
        }

        // move the other
        _currentPosition += Spacing;
    }

    private void Start()
    {
        _countPool      = new TrackedPrefabPool(CountPrefab);
        _emptyCountPool = new TrackedPrefabPool(EmptyCountPrefab);
    }

    private void Update()
    {
        if (Center != _lastCenter)
        {
            _dirty = true;
        }
        else if (CurrentCount != _lastCurrentCount)
        {
            _dirty = true;
        }
        else if (MaximumCount != _lastMaximumCount)
        {
            _dirty = true;
        }

        if (_dirty)
        {
            _dirty                = false;
            _lastCenter           = Center;
            _lastCurrentCount     = CurrentCount;
            _lastMaximumCount     = MaximumCount;

            Refresh();
        }
    }
}
