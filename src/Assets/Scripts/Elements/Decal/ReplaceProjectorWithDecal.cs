/*
 * Replaces a Projector's shadow with a shadow-plane prefab that sits on the ground below the
 * object. Start turns off the projector, spawns the plane sized from the projector's aspect ratio
 * and orthographic size, and moves it under a shared "_Shadows" root. Each LateUpdate raycasts
 * down again only when ShouldRecalculate reports that this object or the hit object has moved. It
 * then keeps the plane under the object at the last ground height, tilted to the hit surface
 * normal. OnEnable, OnDisable and OnDestroy show, hide and destroy the plane along with this
 * component.
 */
using UnityEngine;
using Melbetix.Unity.Storage;


[RequireComponent(typeof(Projector))]
public class ReplaceProjectorWithDecal : MonoBehaviour
{
	/// <summary>
	/// Fixed buffer for RaycastNonAlloc, so any hits past the 50th are dropped.
	/// </summary>
	RaycastHit[] _hits = new RaycastHit[50];

	public GameObject LastHitObject;
	public Vector3 LastHitPos;
	public Vector3 LastRayOrigin;

	Vector3 _lastHitObjectPosition = Vector3.zero;
	public float _lastY;

	bool _haveObject;
	Projector _proj;
	bool _disabled;
	float _rangeSquared;
	float _minDistance;
	float _maxDistance = 4f; // 4
	float _shadowRange;
	float _distanceFromGround;
	static GameObject _shadowParent;
	static Camera _mainCamera;
	GameObject _shadow;
	Vector3 _lastPosition = Vector3.zero;
	Vector3 _lastNormal = Vector3.up;
	static Vector3 SHADOW_OFFSET = new Vector3( 0.0f, 0.075f, 0.0f );

	static GameObject GetShadowParent()
	{
		if (_shadowParent == null)
		{
			_shadowParent = new GameObject();
			_shadowParent.name = "_Shadows";
		}

		return _shadowParent;
	}

	static Camera GetMainCamera()
	{
		if (_mainCamera == null)
		{
			_mainCamera = Camera.main;
		}

		return _mainCamera;
	}

	static GameObject _shadowPrefab;
	static GameObject GetShadowPrefab()
	{
		if ( _shadowPrefab == null)
		{
			_shadowPrefab = ResourceLoader.Load<GameObject>("Prefabs/ShadowPlane");
		}

		return _shadowPrefab;
	}

	/// <summary>
	/// A value of -1 means the layer mask has not been built yet.
	/// </summary>
	static int _defaultLayer = -1;
	static int GetDefaultLayer()
	{
		if ( _defaultLayer == -1 )
		{
			_defaultLayer = (1 << LayerMask.NameToLayer( "Default" )) | (1 << LayerMask.NameToLayer("LightingIncludeExclude"));
		}

		return _defaultLayer; 
	}

	// Use this for initialization
	void Start()
	{
		transform.localPosition = Vector3.zero;

		FaceDown faceDown = GetComponent<FaceDown>();
		if (faceDown != null)
		{
			Destroy(faceDown);
		}
		CreateShadow();
	}

	void CreateShadow()
	{
		var shadowPlane = GetShadowPrefab();
		_proj = GetComponent<Projector>();
		_proj.enabled = false;
		_maxDistance = _proj.farClipPlane;

		if (shadowPlane == null)
		{
			return;
		}

		_shadow = Instantiate(shadowPlane);

		_shadow.name = "Shadow";
		_shadow.transform.position = transform.position;
		_shadow.transform.parent = transform;

		CalculateShadowPosition();

		transform.localScale = Vector3.one;
		// For example, aspectRatio 1 and orthographicSize 0.3 give a scale of 0.75 on each axis,
		// and orthographicSize 0.6 gives 1.5.
		Vector3 scale = new Vector3(_proj.aspectRatio * 0.75f, 0.75f, 0.75f) * (_proj.orthographicSize / 0.3f);
		
		// Dividing by this transform's world scale keeps the plane at the computed world size,
		// because moving it to the shared parent keeps its world scale.
		scale.Scale(new Vector3(1f / transform.lossyScale.x, 1f / transform.lossyScale.y, 1f / transform.lossyScale.z));
	
		_shadow.transform.localScale = scale;
		_shadow.transform.parent = GetShadowParent().transform;

		FadeOnDistance fader = _shadow.EnsureComponent<FadeOnDistance>();
		fader.Watch = transform;
		fader.MaxDistance = _maxDistance;

		Vector3 forwards = transform.up;
		forwards.y = 0;
		_shadow.transform.rotation = Quaternion.LookRotation(forwards.normalized);
	}

	void OnDisable()
	{
		if ( _shadow != null )
		{
			_shadow.SetActive( false );
		}
	}

	void OnEnable()
	{
		if ( _shadow != null )
		{
			_shadow.SetActive( true );
		}

		_haveObject = true;
		LastHitObject = null;
	}

	void OnDestroy()
	{
		if ( _shadow != null )
		{
			Destroy( _shadow );
			_shadow = null;
		}
	}

	void CalculateShadowPosition()
	{
		Vector3 pos;
		if (GetGroundPosition(out pos))
		{
			_shadow.SetActive(true);
			_shadow.transform.position = pos;
			_lastY = pos.y;
		}
		else
		{
			_shadow.SetActive(false);
		}
	}

	bool WorkValidator()
	{ 
		return this != null;
	}

	bool GetGroundPosition( out Vector3 pos )
	{
		// The ray starts 0.3 units above the object so that a surface level with the object is
		// still hit.
		var ray = new Ray(transform.position + Vector3.up * 0.3f, Vector3.down);
		int numHits = Physics.RaycastNonAlloc(ray, _hits, _maxDistance, GetDefaultLayer());
		if (numHits == 0)
		{
			pos = Vector3.zero;
			return false;
		}
		else		
		{
			var hit = new RaycastHit();

			// Starting above _maxDistance means that if no hit lies ahead of the origin, the check
			// after the loop returns false.
			float minDistance = _maxDistance + 1;
			for (int i = 0; i < numHits; i++)
			{
				RaycastHit currentHit = _hits[i];
				Vector3 diff = currentHit.point - ray.origin;
				// The dot product is the hit's distance along the downward ray, and negative
				// values lie behind the origin.
				float dot = Vector3.Dot(diff, ray.direction);
				if (dot >= 0 && dot < minDistance)
				{
					minDistance = dot;
					hit = currentHit;
				}
			}

			if ( minDistance > _maxDistance )
			{
				LastHitObject = null;
				_haveObject = false;
				pos = Vector3.zero;
				return false;
			}

			pos = hit.point;

			// Add SHADOW_OFFSET to raise shadow from surface
			// avoiding z-bleeding between shadow texture and shadow casting surface
			pos = pos + SHADOW_OFFSET;

			LastHitPos = hit.point;
			LastRayOrigin = transform.position;
			LastHitObject = hit.collider.gameObject;
			_lastHitObjectPosition = LastHitObject.transform.position;
			_haveObject = true;
			_lastNormal = hit.normal;

			return true;
		}

	}

	bool ShouldRecalculate()
	{
		// The threshold is squared, so a move of more than about 0.32 units triggers a new
		// raycast.
		float delta = (transform.position - _lastPosition).sqrMagnitude;
		if ( delta > 0.1f )
		{
			return true;
		}

		if ( _haveObject )
		{
			// A destroyed or moved ground object also forces a new raycast.
			if ( LastHitObject == null || _lastHitObjectPosition != LastHitObject.transform.position )
			{
				return true;
			}
		}

		return false;
	}

	void LateUpdate()
	{
		var cam = GetMainCamera();
		if (cam == null)
		{
			return;
		}

		if ( _shadow == null )
		{
			CreateShadow();
			if ( _shadow == null )
			{
				// Without a prefab no plane can be made, so the component removes itself.
				Destroy( this );
				return;
			}
		}
		

		if ( ShouldRecalculate() )
		{
			CalculateShadowPosition();
			_lastPosition = transform.position;
		}

		Vector3 shPos = transform.position;
		// Only the height comes from the last raycast, while x and z follow the object every
		// frame.
		shPos.y = _lastY;
		_shadow.transform.position = shPos;		

		var forward = transform.up;
		// Removes the part of the object's up vector along the surface normal, so the plane lies
		// flat on the surface. For example, up (0.6, 0.8, 0) on flat ground becomes (0.6, 0, 0).
		forward -= Vector3.Dot( _lastNormal, forward ) * _lastNormal;
		_shadow.transform.rotation = Quaternion.LookRotation(forward, _lastNormal);
	}
}
