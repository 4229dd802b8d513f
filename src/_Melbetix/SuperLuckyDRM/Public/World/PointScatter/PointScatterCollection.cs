/*
 * Records a trail of positions. Each frame, while the loaded level still matches the one seen at
 * capture start, the Follow position is added unless a stored point lies within MinDistance.
 * Points can also be seeded, forced or replaced outright. On destroy they can be saved as JSON.
 * The object survives scene loads, so SceneID is what ties captured points to one level.
 */
using System.Collections.Generic;
using UnityEngine;


[ExecuteInEditMode]
public class PointScatterCollection : MonoBehaviour
{

    [Tooltip("When true - ignrores follow and instead adds points at the locatino of the editor camera.")]
    public bool UseEditorCamera = false;
    public bool SaveOnDestroy = false;

    public int SceneID;

    [Tooltip("Object that we're following.")]
    public Transform Follow;
    public string Filename = "points.tmp";

    /// <summary>
    /// Null until Start or SetControlPoints creates it; GetPoints and ForceAddPoint use it without
    /// a check.
    /// </summary>
    private PointCollection _points;
    private PointCollection _scatterPoints;

    [Tooltip("Min distance two points can be to each other.")]
    public float MinDistance = 5;
    [Tooltip("Max distance we'll travel from a control point.")]
    public float MaxScatterDistance = 10;

    [Tooltip("When scattering - raycast against level geometry.")]
    public bool UsesRaycastForScatter = true;
    [Tooltip("How long to extend teh ray when raycasting.  Helps keep objects away from walls.")]
    public float RayExtendDistance = 1;


    public List<Vector3> GetPoints()
    {
        return _points.GetAllPoints();
    }
    public PointCollection GetPointCollection()
    {
        return _points;
    }
    public List<Vector3> GetScatteredPoints()
    {
        return _scatterPoints.GetAllPoints();
    }

    void Start()
    {
        DontDestroyOnLoad(gameObject);
        StartCapturing();
    }

    /// <summary>
    /// Starts capturing; can be called again to clear bank.
    /// </summary>
    public void StartCapturing()
    {
        // Only the first call creates the collection and records SceneID; later calls keep the
        // existing points and scene.
        if (_points == null)
        {
            _points = new PointCollection();
            // CaptureNextPoint compares the current level's hash with this value each frame. After
            // another level loads, capture stops but the stored points remain.
            SceneID = Melbetix.SuperLucky.Global.GameScenesInterface.loadedLevelName.GetHashCode();
        }
    }

    void Update()
    {
        CaptureNextPoint();
    }

    public void SetControlPoints(List<Vector3> points)
    {
        // Replaces any existing points and skips the MinDistance test, so the given points may lie
        // closer together.
        _points = new PointCollection();
        foreach (var point in points)
            _points.AddPoint(point);
    }

    public void CaptureNextPoint()
    {
        // When UseEditorCamera is true, no point is added here.
        if (_points == null || ((Follow == null) && !UseEditorCamera))
            return;
        
        if (SceneID == Melbetix.SuperLucky.Global.GameScenesInterface.loadedLevelName.GetHashCode())
        {
            if (!UseEditorCamera)
            {
                var pos = Follow.transform.position;


                TryAndAddPoint(pos, _points);
            }
        }
    }



    public bool TryAndAddSeedPoint(Vector3 pos)
    {
        return TryAndAddPoint(pos, _points);
    }

    private bool TryAndAddPoint(Vector3 pos, PointCollection list)
    {
        // With MinDistance 5, a point 3 units from a stored one is rejected, and one 6 units away
        // is added.
        if (!list.HasPointsInSphere(pos, MinDistance))
        {
            list.AddPoint(pos);
            return true;
        }
        return false;
    }

    public void ForceAddPoint(Vector3 pos)
    {
        _points.AddPoint(pos);
    }

    private bool PathIsClear(Vector3 start, Vector3 end)
    {
        var segment = end - start;
        var dist = segment.magnitude;
        segment /= dist;

        Ray ray = new Ray(start, segment);
        // The ray runs RayExtendDistance past the end, so geometry just beyond the target also
        // counts as blocking.
        return !Physics.Raycast(ray, dist + RayExtendDistance);
    }

    void OnDestroy()
    {
        // Only control points are saved; an empty Filename writes nothing.
        if (SaveOnDestroy && _points != null)
            SavePoints(Filename, _points.GetAllPoints());
    }

    public void SavePoints(string name, List<Vector3> points)
    {
        if (string.IsNullOrEmpty(name))
            return;

        SimpleJSON.JSONClass json = new SimpleJSON.JSONClass();
        SimpleJSON.JSONArray jarray = new SimpleJSON.JSONArray();
        // Each point becomes three consecutive numbers x, y and z, so n points give a flat array
        // of 3n values.
        for (int i = 0; i < points.Count; ++i)
        {
            var v = points[i];
            jarray.Add(new SimpleJSON.JSONData(v.x));
            jarray.Add(new SimpleJSON.JSONData(v.y));
            jarray.Add(new SimpleJSON.JSONData(v.z));
        }
        json["points"] = jarray;
        var path = GetFullPath(name);
        GameDB.SaveJSONWithPath(json, path);
    }


    static string GetFullPath(string name)
    {
        // For example, "points.tmp" maps to dataPath + "/../Culling/Points/points.tmp.json", a
        // folder beside the data folder.
        return Application.dataPath + "/../Culling/Points/" + name + ".json";
    }
}
