using UnityEngine;

// A line of a few fixed points (the aim arrow's arc): set the count and each point; they go to the LineRenderer beside it.
public class StaticLineRenderer : MonoBehaviour
{
    private Vector3[] _points = new Vector3[0];
    private LineRenderer _line;

    public int PositionCount
    {
        get { return _points.Length; }
        set
        {
            System.Array.Resize(ref _points, value);
            if (Line != null)
            {
                Line.positionCount = value;
            }
        }
    }

    public Vector3 this[int index]
    {
        get { return _points[index]; }
        set
        {
            _points[index] = value;
            if (Line != null)
            {
                Line.SetPosition(index, value);
            }
        }
    }

    private LineRenderer Line
    {
        get
        {
            if (_line == null)
            {
                _line = GetComponent<LineRenderer>();
            }
            return _line;
        }
    }
}
