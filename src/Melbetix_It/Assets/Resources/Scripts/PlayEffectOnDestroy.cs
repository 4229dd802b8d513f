/*
 * Follows a monitored transform at a fixed local offset after unparenting itself, so it outlives
 * that transform. When the monitored object is gone, it plays the named effect at its last
 * position and destroys itself.
 */
using UnityEngine;

public class PlayEffectOnDestroy : MonoBehaviour
{
    [SerializeField]
    [Tooltip("The object to destroy. If left blank, will default to parent.")]
    private Transform _transformToMonitor;
    [SerializeField]
    private string _effectName;

    private Vector3 _positionOffset;

    // Use this for initialization
	void Start ()
	{
	    if (_transformToMonitor == null)
	    {
	        _transformToMonitor = transform.parent;
	    }
	    if (_transformToMonitor != null)
	    {
	        _positionOffset = _transformToMonitor.transform.InverseTransformPoint(transform.position);
	    }
	    transform.parent = null;
	}
	
	// Update is called once per frame
	void Update () {
	    // Unity's == reports destroyed objects as null. If no transform was ever found, this
	    // branch fires on the first Update.
	    if (_transformToMonitor == null)
	    {
            EffectUtil.PlayEffect(this, _effectName, attach: false);
            Destroy(gameObject);
	    }
	    else
	    {
	        transform.position = _transformToMonitor.TransformPoint(_positionOffset);
	    }
	}
}
