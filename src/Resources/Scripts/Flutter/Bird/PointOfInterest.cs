/*
 * Keeps one static registry of active points of interest and answers "nearest one ahead" queries
 * against it. Awake, OnEnable, OnDisable and OnDestroy all go through SetInList, which tracks
 * membership so each instance is added or removed at most once. CalculateNearest scans the shared
 * list with optional player-tag, predicate and direction filters, and shrinks its search radius to
 * each accepted hit. FindComponentUpwards caches the helper's result per requested type.
 */
using Melbetix.Unity;
using UnityEngine;
using System.Collections.Generic;
using System;


public class PointOfInterest : MonoBehaviour
{
    /// <summary>
    /// Mirrors whether this instance is currently in _pointsOfInterest.
    /// </summary>
    private bool _added;

	public const float DefaultMaximumDistance = 10f;
	
	/// <summary>
	/// Shared by all instances and read by CalculateNearest.
	/// </summary>
	private static List<PointOfInterest> _pointsOfInterest = new List<PointOfInterest>();

    private Dictionary<Type, Component> _searched = new Dictionary<Type, Component>();
	
	public PointOfInterestType Type;

	public string PlayerLookEffect;

    /// <summary>
    /// Acts only on a change of state, so repeated calls such as Awake followed by OnEnable never
    /// add a duplicate entry.
    /// </summary>
    private void SetInList(bool state)
    {
        if (_added && !state)
        {
            _pointsOfInterest.Remove(this);
        }
        else if (!_added && state)
        {
            _pointsOfInterest.Add(this);
        }

        _added = state;
    }

    public T FindComponentUpwards<T>() where T : Component
    {
        Component component;
        if (_searched.TryGetValue(typeof(T), out component))
        {
            return component as T;
        }

        component = HelperFunctions.FindComponentUpwards<T>(this);
        // TryGetValue just missed, so Add cannot hit an existing key, and whatever the helper
        // returned is reused on later calls.
        _searched.Add(typeof(T), component);

        return component as T;
    }

    public static PointOfInterest CalculateNearest(Vector3 origin, Vector3 forward, float maximumDistance = DefaultMaximumDistance, bool targetPlayerOnly = false, Func<PointOfInterest, bool> filter = null, Func<Vector3, Vector3, bool> offsetFilter = null)
    {
        // Comparisons use squared lengths, so no square root is needed; for example, the default
        // 10 becomes 100.
        var maximumDistanceSq = maximumDistance * maximumDistance;

        PointOfInterest nearest = null;

        for (int i = 0; i < _pointsOfInterest.Count; ++i)
        {
            PointOfInterest pointOfInterest = _pointsOfInterest[i];

            if (targetPlayerOnly == true && pointOfInterest.gameObject.CompareTag("Player") == false)
            {
                continue;
            }
            
            if (pointOfInterest != null && (filter == null || filter(pointOfInterest)))
            {
                Vector3 offset = (pointOfInterest.transform.position - origin);
                float sqrMagnitude = offset.sqrMagnitude;
                if (sqrMagnitude < maximumDistanceSq)
                {
                    if (offsetFilter != null)
                    {
                        if (offsetFilter(forward, offset) == false)
                        {
                            continue;
                        }
                    }
                    else if (Vector3.Dot(offset, forward) < 0.0f)
                    {
                        continue;
                    }

                    nearest = pointOfInterest;
                    // The radius shrinks to the best hit; after a hit at squared distance 36, only
                    // points strictly under 36 can replace it, so on a tie the earlier list entry
                    // wins.
                    maximumDistanceSq = sqrMagnitude;
                }
            }
        }

        return nearest;
    }

    void Awake()
    {
        // Uses activeSelf here, and OnEnable then calls SetInList(true) as well, which the _added
        // flag makes harmless.
        SetInList(gameObject.activeSelf);
    }

    void OnEnable()
    {
        SetInList(true);
    }

    void OnDisable()
    {
        SetInList(false);
    }

    void OnDestroy()
    {
        SetInList(false);
    }
}
