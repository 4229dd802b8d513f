/*
 * Grows a SphereCollider's radius over ScaleTime seconds, from StartScale to EndScale times the
 * radius read in Awake, shaped by ScaleCurve. Calling Play during a run restarts it from the
 * beginning.
 */
using UnityEngine;
using System.Collections;

[RequireComponent(typeof(SphereCollider))]
public class ScaleSphereColliderOverTime : MonoBehaviour 
{
	SphereCollider _collider;
	bool _isScaling;

	float _initialRadius;

	public float StartScale = 0.01f;
	public float EndScale = 1.0f;
	public float ScaleTime = 0.3f;
	public AnimationCurve ScaleCurve = AnimationCurve.Linear( 0.0f, 0.0f, 1.0f, 1.0f );

	void Awake()
	{
		_collider = GetComponent<SphereCollider>();
		_initialRadius = _collider.radius;
	}

	public void Play()
	{	
		if (_isScaling)
		{
			StopAllCoroutines();
			_isScaling = false;
		}
		
		_isScaling = true;		
		StartCoroutine( DoScaling() );
	}

	IEnumerator DoScaling()
	{
		float time = 0;
		while ( time < ScaleTime )
		{
			SetScale( time );
			time += Time.deltaTime;

			yield return null;
		}
		
		// At this point time is at least ScaleTime, so the clamped value is 1 and the radius ends
		// at the curve's final value.
		SetScale(time);
		_isScaling = false;
	}

	void SetScale( float t )
	{
		float clampedTime = Mathf.Clamp01( t / ScaleTime );
		float curvedTime = ScaleCurve.Evaluate( clampedTime);
		_collider.radius = Mathf.LerpUnclamped( StartScale, EndScale, curvedTime ) * _initialRadius;
	}

}
