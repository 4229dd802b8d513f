/*
 * Fills this object's box collider footprint with a grid of ghost prefab instances parented to it,
 * spaced by the ghost capsule radius times distanceApart. Rotation is cleared during placement and
 * restored afterwards, so the finished grid turns with the object.
 */
using System.Collections.Generic;
using UnityEngine;

public class GhostMoshSpawner : MonoBehaviour
{
    #region PRIVATE FIELDS

    #region private Collider fields & properties

    private BoxCollider _groundCollider = null;

    #endregion //private Collider fields & properties

    #region Serializable section for [SerializeField] private members

    [SerializeField] private CapsuleCollider _ghostCollider = null;
    [SerializeField] private GameObject _ghostPrefab = null;
    [SerializeField] private float distanceApart = 6.5f;

    #endregion //Serializable section for [SerializeField] private members


    #endregion //PRIVATE FIELDS

    private List<GameObject> _ghosts = new List<GameObject>();

    void Start()
    {
        // Without either reference nothing spawns and _groundCollider stays unassigned.
        if (_ghostPrefab == null || _ghostCollider == null)
        {
            Melbetix.Unity.Debug.DebugMelbetix.LogError("Ghost reference(s) unset");
            return;
        }

        _groundCollider = GetComponent<BoxCollider>();
        // Counts round up: with a 10-unit-wide box, radius 0.5 and spacing 6.5, the step is 3.25
        // and ceil(3.08) gives 4 columns.
        var numX = Mathf.CeilToInt((_groundCollider.size.x * transform.localScale.x) / (_ghostCollider.radius * distanceApart));
        var numZ = Mathf.CeilToInt((_groundCollider.size.z * transform.localScale.z) / (_ghostCollider.radius * distanceApart));

        var originalRotation = transform.rotation;
        // Bounds are axis-aligned in world space, so identity rotation makes bounds.min the box's
        // corner.
        transform.rotation = Quaternion.identity;

        for (var j = 0; j < numZ; j++)
            for (var i = 0; i < numX; i++)
            {
                var x = _groundCollider.bounds.min.x + (_ghostCollider.radius * distanceApart) * i;
                var z = _groundCollider.bounds.min.z + (_ghostCollider.radius * distanceApart) * j;
                // Probing far below returns the box's bottom y here.
                var y = _groundCollider.ClosestPointOnBounds(new Vector3(x, -10000.0f, z)).y;
                GameObject ghost = Instantiate(_ghostPrefab, new Vector3(x, y, z), Quaternion.identity);
                if (ghost != null)
                {
                    ghost.transform.parent = transform;
                    _ghosts.Add(ghost);
                }
            }

        transform.rotation = originalRotation;
    }
}
