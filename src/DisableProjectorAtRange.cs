using UnityEngine;

// Turns its projector (a blob shadow, a decal) off while the main camera is farther than Range from it, and back on
// when the camera comes near again.
[RequireComponent(typeof(Projector))]
public class DisableProjectorAtRange : MonoBehaviour
{
    public float Range = 30f;

    private Projector _projector;

    private void Start()
    {
        _projector = GetComponent<Projector>();
    }

    private void Update()
    {
        Camera cam = Camera.main;
        if (_projector == null || cam == null)
        {
            return;
        }
        _projector.enabled = (cam.transform.position - transform.position).sqrMagnitude <= Range * Range;
    }
}
