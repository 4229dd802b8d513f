/*
 * Points keep their insertion order and duplicates are allowed; the sphere test scans them in
 * order, returns at the first hit and compares squared distances, so no square root is taken.
 */
using System.Collections.Generic;
using UnityEngine;

// A set of points in space that answers whether any lies within a sphere.
public class PointCollection
{
    private readonly List<Vector3> _points = new List<Vector3>();

    public int Count
    {
        get { return _points.Count; }
    }

    public void AddPoint(Vector3 point)
    {
        _points.Add(point);
    }

    public List<Vector3> GetAllPoints()
    {
        // Returns a new list each call, so callers can change it without changing the collection.
        return new List<Vector3>(_points);
    }

    public bool HasPointsInSphere(Vector3 center, float radius)
    {
        float sqrRadius = radius * radius;
        for (int i = 0; i < _points.Count; i++)
        {
            // The boundary counts as inside: radius 2 and a point 2 units away give 4 <= 4.
            if ((_points[i] - center).sqrMagnitude <= sqrRadius)
            {
                return true;
            }
        }
        return false;
    }
}
