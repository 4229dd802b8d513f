using Melbetix.Unity.Debug;
using UnityEngine;
using System.Collections.Generic;
 
/// <summary>
/// This component will automagically, well, smooth our physics. Pretty simple concept: Render the objects a frame behind.
/// Also we move visual anchors out of the gameobject so we have seperate bounds for collision
/// than we have for visuals. TLDR: SMOOTHS PHYSICS AND FIXES BOUNDS CONFLICTS
/// </summary>
public class AutomagicalSmoothPhysics : MonoBehaviour {
	/// <summary>
	/// Receives the smoothed pose. When it is null at Start, one is built by splitting the meshes
	/// off this object.
	/// </summary>
	public Transform VisualAnchor;
 
	public bool SplitEvenIfWeHaveVisualAnchor;
	[Tooltip("Makes it use the update called from another AutomagicalSmoothPhysics controller that has this object in its list.")]
	public bool UseExternalLateUpdate;
	[Tooltip("Whether or not we should interpolate even if our Rigidbody is Kinematic.")]
	public bool AlwaysSmooth = false;
	[Tooltip("Whether or not we should do any smoothing at all. Checked on Start.")]
	public bool SmoothingEnabled = false;
	public Vector3 PositionOffset = Vector3.zero;
	// for interpolation
	private Vector3 _trailPosition;
	private Quaternion _trailRotation;
 
#pragma warning disable 0414 // LET ME ALONE UNITY
	private Vector3 _lastPosition;
	private Quaternion _lastRotation;
	private Vector3 _position;
	private Quaternion _rotation;
	private Vector3 _newPosition;
	private Quaternion _newRotation;
#pragma warning restore
 
	private Quaternion _baseRotation;
 
	private bool _hasHadFirstFrame = false;
	private bool _isSmoothing = false;
	private Rigidbody _body;
 
	// for morphing
	private Transform _trackedTransform;
	private Vector3 _lastLocalPosition;
	private Vector3 _lastGlobalPosition;
	private int _lastFrame;
 
	// move things in the group
	public List<AutomagicalSmoothPhysics> ToMove = new List<AutomagicalSmoothPhysics>();
 
	#region Morphing
	/// <summary>
	/// Setting this captures the current world position and its position local to the tracked
	/// transform. Setting null resets the local position to zero.
	/// </summary>
	public Transform TrackedTransform {
		get { return _trackedTransform; }
		set {
			_trackedTransform = value;
			_lastGlobalPosition = transform.position;
			if (_trackedTransform != null) {
				_lastLocalPosition = _trackedTransform.InverseTransformPoint(_lastGlobalPosition);
			}
			else {
				_lastLocalPosition.Set(0, 0, 0);
			}
		}
	}
	#endregion
 
	/// <summary>
	/// A static renderer aborts the split before anything is created. Renderers without a
	/// MeshFilter are nulled in the list so DeleteComponents leaves them in place. The others are
	/// copied under the new anchor, then the originals are removed.
	/// </summary>
	private void SplitUpVisualsAndCollision(GameObject go, out Transform visualAnchor) {
		var renderers = HelperFunctions.FindComponentsInChildren<MeshRenderer>(go.transform);
		var filters = HelperFunctions.FindComponentsInChildren<MeshFilter>(go.transform);
 
		for (int i = 0; i < renderers.Count; i++) {
			// because if this happens, we can't split them.
			if (renderers[i].gameObject.isStatic) {
				visualAnchor = null;
				return;
			}
		}
 
		visualAnchor = new GameObject("VisualAnchor").transform;
 
		visualAnchor.transform.parent = go.transform;
		// The anchor matches this object's pose with unit local scale, so copies placed under it
		// keep their world placement.
		visualAnchor.transform.position = go.transform.position;  // should be identity anyway.
		visualAnchor.transform.rotation = go.transform.rotation;
		visualAnchor.transform.localScale = Vector3.one;
 
		for (int i = 0; i < renderers.Count; i++) {
			var renderer = renderers[i];
			if (renderer.gameObject.isStatic) {
				DebugMelbetix.LogError("WTF: " + renderer.name, renderer);
			}
			if (renderer.GetComponent<MeshFilter>() == null) {
				renderers[i] = null;
				continue;
			}
			CopyTo(renderer, CreateEmptyGameObject(renderer, visualAnchor));
		}
 
		DeleteComponents(renderers);
		DeleteComponents(filters);
	}
 
	private GameObject CreateEmptyGameObject(Component root, Transform parent) {
		var go = new GameObject(root.name);
		go.layer = root.gameObject.layer;
		go.transform.parent = parent;
		go.transform.position = root.transform.position;
		go.transform.rotation = root.transform.rotation;
 
		// The copy sits under the anchor, which has scale one relative to this transform. So it
		// takes the product of local scales from root up to, but not including, this transform.
		// For example, scales of 2 and 0.5 give 1.
		if (root.transform != transform) {
			var scale = Vector3.one;
			for (var t = root.transform; t != null && t != transform; t = t.parent) {
				scale = Vector3.Scale(scale, t.localScale);
			}
			go.transform.localScale = scale;
		}
		else {
			go.transform.localScale = Vector3.one;
		}
 
		return go;
	}
 
	private static void DeleteComponents<T>(List<T> comps) where T : Component {
		for (int i = 0; i < comps.Count; i++) {
			var comp = comps[i];
			// Null entries are the renderers that SplitUpVisualsAndCollision chose to keep.
			if (comp != null) {
				DestroyImmediate(comp);
			}
		}
	}
 
	private static void CopyTo(MeshRenderer currentRenderer, GameObject target) {
		var filter = currentRenderer.GetComponent<MeshFilter>();
		if (filter == null) return;
 
		var newRenderer = target.AddComponent<MeshRenderer>();
		var newFilter = target.AddComponent<MeshFilter>();
 
		newFilter.sharedMesh = filter.sharedMesh;
		newRenderer.enabled = currentRenderer.enabled;
		newRenderer.sharedMaterials = currentRenderer.sharedMaterials;
		newRenderer.useLightProbes = currentRenderer.useLightProbes;
		newRenderer.shadowCastingMode = currentRenderer.shadowCastingMode;
		newRenderer.receiveShadows = currentRenderer.receiveShadows;
	}
 
	private static void CopyTo(MeshCollider currentCollider, GameObject target) {
		var c = target.AddComponent<MeshCollider>();
		c.enabled = currentCollider.enabled;
		c.sharedMesh = currentCollider.sharedMesh;
		c.sharedMaterial = currentCollider.sharedMaterial;
		c.enabled = currentCollider.enabled;
		c.isTrigger = currentCollider.isTrigger;
		c.convex = currentCollider.convex;
	}
 
	private static void CopyTo(BoxCollider currentCollider, GameObject target) {
		var c = target.AddComponent<BoxCollider>();
		c.enabled = currentCollider.enabled;
		c.sharedMaterial = currentCollider.sharedMaterial;
		c.center = currentCollider.center;
		c.size = currentCollider.size;
	}
 
	private static void CopyTo(SphereCollider currentCollider, GameObject target) {
		var c = target.AddComponent<SphereCollider>();
		c.enabled = currentCollider.enabled;
		c.sharedMaterial = currentCollider.sharedMaterial;
		c.center = currentCollider.center;
		c.radius = currentCollider.radius;
	}
 
	private static void CopyTo(CapsuleCollider currentCollider, GameObject target) {
		var c = target.AddComponent<CapsuleCollider>();
		c.enabled = currentCollider.enabled;
		c.sharedMaterial = currentCollider.sharedMaterial;
		c.center = currentCollider.center;
		c.radius = currentCollider.radius;
		c.height = currentCollider.height;
	}
 
	private void Start() {
		// if anything here is static, don't bother smoothing.
		if (gameObject.isStatic) {
			enabled = false;
			return;
		}
 
		if (!SmoothingEnabled) {
			enabled = false;
			// to be safe, just parent the visual anchor here for scene hierarchy cleanliness
			if (VisualAnchor != null && VisualAnchor.parent != transform) {
				VisualAnchor.parent = transform;
			}
			return;
		}
 
		// A previous anchor is reparented under the new one, or restored if the split failed. With
		// no anchor at all, the component disables itself.
		if (VisualAnchor == null || SplitEvenIfWeHaveVisualAnchor) {
			var old = VisualAnchor;
			SplitUpVisualsAndCollision(gameObject, out VisualAnchor);
			if (old != null) {
				if (VisualAnchor == null) {
					VisualAnchor = old;
				}
				else {
					old.parent = VisualAnchor;
				}
			}
			// we're not needed.
			if (VisualAnchor == null) {
				enabled = false;
				return;
			}
		}
 
		// in case we somehow didnt' split the objects, just don't process this shit, we don't need it.
		if (VisualAnchor == null) {
			_baseRotation = Quaternion.identity;
			return;
		}
 
		// This is the anchor rotation relative to the body, re-applied later as _rotation *
		// _baseRotation.
		_baseRotation = Quaternion.Inverse(transform.rotation) * VisualAnchor.rotation;
 
		ResetPositioning();
		_body = HelperFunctions.FindComponentUpwards<Rigidbody>(this);
	}
 
	private void OnDisable() {
		_hasHadFirstFrame = false;
	}
 
	public void ResetPositioning() {
		// Every history slot starts at the current pose so the first blends don't use stale
		// values.
		_trailPosition = _newPosition = _lastPosition = _position = transform.position;
		_trailRotation = _newRotation = _lastRotation = _rotation = transform.rotation;
		_hasHadFirstFrame = false;
	}
 
	private void OnEnable() {
		ResetPositioning();
	}
 
	private void FixedUpdate() {
		if (VisualAnchor == null) {
			return;
		}
		if (!_isSmoothing) {
			return;
		}
 
		// Shifts the history one step per physics tick: trail takes last, last takes new, and new
		// takes the current transform.
		_trailPosition = _lastPosition;
		_trailRotation = _lastRotation;
 
		_lastPosition = _newPosition;
		_lastRotation = _newRotation;
 
		_newPosition = transform.position;
		_newRotation = transform.rotation;
 
		_hasHadFirstFrame = true;
		// Records which render frame had a physics step, so DoUpdate can tell whether one ran this
		// frame.
		_lastFrame = Time.frameCount;
	}
 
	private static Vector3 PositionInterpolate(Vector3 a, Vector3 b, Vector3 c, float progress) {
		var t1 = Vector3.Lerp(a, b, progress);
		var t2 = Vector3.Lerp(b, c, progress);
 
		// This is a quadratic Bezier between a and c with control b. At progress 0.5 it gives a/4
		// + b/2 + c/4.
		return Vector3.Lerp(t1, t2, progress);
	}
 
	private static Quaternion RotationInterpolate(Quaternion a, Quaternion b, Quaternion c, float progress) {
		var t1 = Quaternion.Lerp(a, b, progress);
		var t2 = Quaternion.Lerp(b, c, progress);
 
		// i want to think we could lerp between them better than...lerping, but i don't think so because no quad spline with quaternion
		return Quaternion.Lerp(t1, t2, progress);
	}
 
	private void DoUpdate() {
		if (VisualAnchor == null) {
			return;
		}
		// While smoothing, nothing is drawn until FixedUpdate has taken a sample.
		if (!_hasHadFirstFrame && _isSmoothing) {
			// this should only happen now if for some reason we're meant to start doing this thing, but we haven't run an FU yet because we're not in the flow.
			return;
		}
		var shouldInstantMove = _body != null && (_body.isKinematic || _body.IsSleeping());
		// AlwaysSmooth keeps kinematic bodies smoothed, but sleeping bodies still snap.
		if (shouldInstantMove && AlwaysSmooth && _body.isKinematic) {
			shouldInstantMove = false;
		}
		if (shouldInstantMove) {
			// just...instant move
			_position = transform.position;
			_rotation = transform.rotation;
			// this will basically cancel out the smooth movement until things start awake again, which'll make them properly interpolate as well
			// based on our new start point.
			_isSmoothing = false;
			// The snap ignores PositionOffset. The block below is skipped because _isSmoothing was
			// just cleared.
			VisualAnchor.position = _position;
			VisualAnchor.rotation = _rotation * _baseRotation;
		}
		else if (_isSmoothing) {
			// do our thing
			var progress = Time.frameCount == _lastFrame ? 0f : .5f;
			_position = Vector3.Lerp(_lastPosition, _newPosition, progress);
			_rotation = Quaternion.Lerp(_lastRotation, _newRotation, progress);
		}
		else {
			// our start condition.
			_isSmoothing = true;
			ResetPositioning();
		}
		if (_isSmoothing) {
			if (shouldInstantMove) {
				_isSmoothing = false;
			}
 
			VisualAnchor.position = _position + PositionOffset;
			VisualAnchor.rotation = _rotation * _baseRotation;
		}
 
		// Members that set UseExternalLateUpdate skip their own Update and are driven here after
		// this anchor moves. This recurses through their own ToMove lists.
		for (int i = 0; i < ToMove.Count; i++) {
			if (ToMove[i] == null) continue;
			if (!ToMove[i].UseExternalLateUpdate) continue;
			ToMove[i].DoUpdate();
		}
	}
 
	private void Update() {
		if (!UseExternalLateUpdate)
			DoUpdate();
	}
}
