// Stand-in for iTween (Pixelplacement tween library): the path interpolation and the scale tween the game calls.
using System.Collections;
using UnityEngine;

public class iTween : MonoBehaviour
{
    // The point at percent (0..1) along a Catmull-Rom path through the points, end points doubled as controls.
    public static Vector3 PointOnPath(Vector3[] path, float percent)
    {
        Vector3[] pts = new Vector3[path.Length + 2];
        System.Array.Copy(path, 0, pts, 1, path.Length);
        pts[0] = pts[1] + (pts[1] - pts[2]);
        pts[pts.Length - 1] = pts[pts.Length - 2] + (pts[pts.Length - 2] - pts[pts.Length - 3]);
        int numSections = pts.Length - 3;
        int currPt = Mathf.Min(Mathf.FloorToInt(Mathf.Clamp01(percent) * numSections), numSections - 1);
        float u = Mathf.Clamp01(percent) * numSections - currPt;
        Vector3 a = pts[currPt], b = pts[currPt + 1], c = pts[currPt + 2], d = pts[currPt + 3];
        return 0.5f * ((-a + 3f * b - 3f * c + d) * (u * u * u) + (2f * a - 5f * b + 4f * c - d) * (u * u) + (-a + c) * u + 2f * b);
    }

    Vector3 _from, _to;
    float _time, _elapsed;

    // Arguments as name/value pairs, as iTween takes them.
    public static Hashtable Hash(params object[] args)
    {
        var table = new Hashtable();
        for (int i = 0; i + 1 < args.Length; i += 2)
        {
            table[args[i]] = args[i + 1];
        }
        return table;
    }

    // Tweens the target's local scale to "scale" over "time" seconds (easing is not modelled).
    public static void ScaleTo(GameObject target, Hashtable args)
    {
        var tween = target.AddComponent<iTween>();
        tween._from = target.transform.localScale;
        tween._to = (Vector3)args["scale"];
        tween._time = args.ContainsKey("time") ? System.Convert.ToSingle(args["time"]) : 1f;
    }

    void Update()
    {
        _elapsed += Time.deltaTime;
        float t = _time > 0f ? Mathf.Clamp01(_elapsed / _time) : 1f;
        transform.localScale = Vector3.Lerp(_from, _to, t);
        if (t >= 1f)
        {
            Destroy(this);
        }
    }
}
