/*
 * Static extension helpers for Unity scene objects. They copy component fields by reflection,
 * search for components up and down the transform hierarchy, add components on demand, run delayed
 * actions as coroutines, toggle colliders and collision pairs, apply radius-based force and
 * damage, and do small vector and easing math. Three camera checks share one cached main camera,
 * filled from Camera.main on first use and refilled whenever the cached reference reads as null.
 * The sibling-aware searches climb one ancestor at a time, and at each ancestor they search its
 * subtree while skipping the branch they came from.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;
using Melbetix;
using Melbetix.Events;
using Melbetix.SuperLucky.Camera;
using Melbetix.SuperLucky.Gameplay.Player;
using Melbetix.SuperLucky.Interactions;
using Melbetix.Unity;
using Melbetix.Unity.Physics;
using Melbetix.Unity.Storage;
using UnityEngine;

public static class HelperFunctions
{
	/// <summary>
	/// Always adds a new CurveTrackingCamera to dest, even if dest already has one, then copies
	/// fields from source. Returns null when either argument is null; Unity's overloaded equality
	/// also treats destroyed objects as null here.
	/// </summary>
	public static CurveTrackingCamera CopyComponent(CurveTrackingCamera source, GameObject dest)
	{
		if (source != null && dest != null)
		{
			Type type = typeof(CurveTrackingCamera);
			CurveTrackingCamera curveTrackingCamera = dest.AddComponent<CurveTrackingCamera>();
			foreach (FieldInfo fieldInfo in type.GetFields(BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic))
			{
				try
				{
					// Copies public fields and private fields marked [SerializeField], and skips
					// other private fields. Each field is wrapped in its own try so that one
					// failing assignment leaves the remaining fields to be copied.
					if (!(fieldInfo.IsPrivate && !fieldInfo.GetCustomAttributes(typeof(SerializeField), true).Any<object>()))
					{
						fieldInfo.SetValue(curveTrackingCamera, fieldInfo.GetValue(source));
					}
				}
				catch (Exception)
				{
				}
			}
			return curveTrackingCamera;
		}
		return null;
	}

	/// <summary>
	/// Unlike the other two camera overloads, this one reuses a FramingCamera already on dest and
	/// only adds one when none exists, so repeated calls overwrite the same component.
	/// </summary>
	public static FramingCamera CopyComponent(FramingCamera source, GameObject dest)
	{
		if (source != null && dest != null)
		{
			Type type = typeof(FramingCamera);
			FramingCamera framingCamera = dest.GetComponent<FramingCamera>();
			if (framingCamera == null)
			{
				framingCamera = dest.AddComponent<FramingCamera>();
			}
			foreach (FieldInfo fieldInfo in type.GetFields(BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic))
			{
				try
				{
					if (!(fieldInfo.IsPrivate && !fieldInfo.GetCustomAttributes(typeof(SerializeField), true).Any<object>()))
					{
						fieldInfo.SetValue(framingCamera, fieldInfo.GetValue(source));
					}
				}
				catch (Exception)
				{
				}
			}
			return framingCamera;
		}
		return null;
	}

	/// <summary>
	/// Same field-copy rule as the CurveTrackingCamera overload, including always adding a fresh
	/// component.
	/// </summary>
	public static TrackingCamera CopyComponent(TrackingCamera source, GameObject dest)
	{
		if (source != null && dest != null)
		{
			Type type = typeof(TrackingCamera);
			TrackingCamera trackingCamera = dest.AddComponent<TrackingCamera>();
			foreach (FieldInfo fieldInfo in type.GetFields(BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic))
			{
				try
				{
					if (!(fieldInfo.IsPrivate && !fieldInfo.GetCustomAttributes(typeof(SerializeField), true).Any<object>()))
					{
						fieldInfo.SetValue(trackingCamera, fieldInfo.GetValue(source));
					}
				}
				catch (Exception)
				{
				}
			}
			return trackingCamera;
		}
		return null;
	}

	/// <summary>
	/// Compares squared distances to avoid a square root, so squareRange must already be squared.
	/// Returns false when no main camera can be found.
	/// </summary>
	private static bool CheckSquareSimulationRange(Vector3 position, float squareRange)
	{
		if (HelperFunctions._mainCamera == null)
		{
			HelperFunctions._mainCamera = Camera.main;
		}
		return HelperFunctions._mainCamera != null && (HelperFunctions._mainCamera.transform.position - position).sqrMagnitude < squareRange;
	}

	/// <summary>
	/// Goes through every renderer in the hierarchy, including this object's own, and every
	/// material slot on each. Writing through materials rather than sharedMaterials changes this
	/// renderer's own material instances instead of the shared asset.
	/// </summary>
	public static void SetBlinkParam(this GameObject go, float speed)
	{
		Renderer[] componentsInChildren = go.GetComponentsInChildren<Renderer>();
		for (int i = 0; i < componentsInChildren.Length; i++)
		{
			Renderer renderer = componentsInChildren[i];
			for (int j = 0; j < renderer.materials.Length; j++)
			{
				renderer.materials[j].SetFloat("_BlinkSpeed", speed);
			}
		}
	}

	/// <summary>
	/// Maps Slow, Medium and Fast to 1, 2 and 3. Off, or any value outside the switch, leaves speed
	/// at 0.
	/// </summary>
	public static void SetBlinkParam(this GameObject go, BlinkRate rate)
	{
		float speed = 0f;
		switch (rate)
		{
		case BlinkRate.Slow:
			speed = 1f;
			break;
		case BlinkRate.Medium:
			speed = 2f;
			break;
		case BlinkRate.Fast:
			speed = 3f;
			break;
		}
		go.SetBlinkParam(speed);
	}

	/// <summary>
	/// Uses VisualSimSquareDistance, 3600, which is 60 squared, so objects within 60 units of the
	/// main camera count as in range.
	/// </summary>
	public static bool ShouldVisuallySimulate(this Component comp)
	{
		return HelperFunctions.CheckSquareSimulationRange(comp.transform.position, HelperFunctions.VisualSimSquareDistance);
	}

	/// <summary>
	/// The override is a plain distance and is squared here. For example, 10 becomes 100 before it
	/// is compared with sqrMagnitude.
	/// </summary>
	public static bool ShouldVisuallySimulate(this Component comp, float rangeOverride)
	{
		return HelperFunctions.CheckSquareSimulationRange(comp.transform.position, rangeOverride * rangeOverride);
	}

	/// <summary>
	/// The general overload uses source's runtime type, so subclasses keep their own fields. After
	/// fields, it copies every writable property, public or not. GetProperties is called without
	/// DeclaredOnly, so inherited writable properties are included too, and exceptions per member
	/// are swallowed.
	/// </summary>
	public static Component CopyComponent(Component source, GameObject dest)
	{
		if (source != null && dest != null)
		{
			Type type = source.GetType();
			Component component = dest.AddComponent(type);
			foreach (FieldInfo fieldInfo in type.GetFields(BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic))
			{
				try
				{
					if (!(fieldInfo.IsPrivate && fieldInfo.GetCustomAttributes(typeof(SerializeField), true).Length == 0))
					{
						fieldInfo.SetValue(component, fieldInfo.GetValue(source));
					}
				}
				catch (Exception)
				{
				}
			}
			foreach (PropertyInfo propertyInfo in type.GetProperties(BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic))
			{
				try
				{
					if (propertyInfo.CanWrite)
					{
						propertyInfo.SetValue(component, propertyInfo.GetValue(source, null), null);
					}
				}
				catch (Exception)
				{
				}
			}
			return component;
		}
		return null;
	}

	/// <summary>
	/// Search order: the object itself, then its descendants, then its ancestors. The upward step
	/// starts again at the object itself, which already has no T by then. GetComponentInChildren
	/// without includeInactive skips inactive descendants.
	/// </summary>
	public static T FindComponent<T>(this Component comp) where T : Component
	{
		Transform transform = comp.transform;
		T component = transform.GetComponent<T>();
		if (component != null)
		{
			return component;
		}
		else
		{
			component = transform.GetComponentInChildren<T>();
			if (component != null)
			{
				return component;
			}
			else
			{
				return HelperFunctions.FindComponentUpwards<T>(comp, false);
			}
		}
	}

	/// <summary>
	/// Returns null for a null comp. Otherwise it climbs the hierarchy through
	/// FindComponentRecursive, and checkSiblings decides whether each ancestor's other branches are
	/// searched as well.
	/// </summary>
	public static T FindComponent<T>(this Component comp, bool checkSiblings) where T : Component
	{
		return (comp != null) ? HelperFunctions.FindComponentRecursive<T>(comp.transform, checkSiblings) : null;
	}

	/// <summary>
	/// Gathers every match along the same upward walk as FindComponentsRecursive, nearest levels
	/// first.
	/// </summary>
	public static List<T> FindComponents<T>(this Component comp, bool checkSiblings = true) where T : Component
	{
		return HelperFunctions.FindComponentsRecursive<T>(comp.transform, checkSiblings);
	}

	/// <summary>
	/// Depth-first, preorder search that returns the first T on parent or any descendant. Because
	/// it walks children with GetChild, inactive children are searched as well. ignore skips one
	/// direct child's whole branch; the recursive calls pass null, so deeper levels skip nothing.
	/// </summary>
	private static T FindComponentInChildrenInternal<T>(Transform parent, Transform ignore = null) where T : Component
	{
		T component = parent.GetComponent<T>();
		if (component != null)
		{
			return component;
		}
		else
		{
			for (int i = 0; i < parent.childCount; i++)
			{
				Transform child = parent.GetChild(i);
				if (child != ignore)
				{
					component = HelperFunctions.FindComponentInChildrenInternal<T>(child, null);
					if (component != null)
					{
						return component;
					}
				}
			}
			return default(T);
		}
	}

	public static T FindComponentInChildren<T>(this Component comp) where T : Component
	{
		return HelperFunctions.FindComponentInChildrenInternal<T>(comp.transform, null);
	}

	private static List<T> FindComponentsInChildrenInternal<T>(Transform parent, Transform ignore = null) where T : Component
	{
		List<T> list = new List<T>();
		// Keeps every match when ignore is null or equals parent, which is the first step of
		// FindComponentsRecursive. Otherwise it drops matches on ignore or any of its descendants.
		// GetComponentsInChildren without includeInactive leaves out inactive objects, unlike the
		// single-result search above.
		list.AddRange(parent.GetComponentsInChildren<T>().Where((T c) => ignore == null || ignore == parent || !c.transform.EqualsOrIsDeepChildOf(ignore)));
		return list;
	}

	/// <summary>
	/// Walks from comp to the root and returns the nearest T. With stopAtBody, the search checks
	/// for T first and then stops at the first transform holding a Rigidbody, so a T on that body
	/// is still found but nothing above it is.
	/// </summary>
	public static T FindComponentUpwards<T>(this Component comp, bool stopAtBody = false) where T : Component
	{
		if (comp == null)
		{
			return default(T);
		}
		else
		{
			Transform transform = comp.transform;
			while (transform != null)
			{
				T component = transform.GetComponent<T>();
				if (component != null)
				{
					return component;
				}
				if (stopAtBody && transform.GetComponent<Rigidbody>() != null)
				{
					break;
				}
				transform = transform.parent;
			}
			return default(T);
		}
	}

	/// <summary>
	/// Collects at most one T per transform, because it uses GetComponent. The list is ordered from
	/// comp up to the root. Returns null for a null comp and an empty list when nothing matches.
	/// </summary>
	public static List<T> FindComponentsUpwards<T>(this Component comp) where T : Component
	{
		if (comp == null)
		{
			return null;
		}
		else
		{
			List<T> list = new List<T>();
			Transform transform = comp.transform;
			while (transform != null)
			{
				T component = transform.GetComponent<T>();
				if (component != null)
				{
					list.Add(component);
				}
				transform = transform.parent;
			}
			return list;
		}
	}

	/// <summary>
	/// Includes go itself. GetComponentsInChildren without includeInactive leaves inactive
	/// descendants on their old layer.
	/// </summary>
	public static void SetChildObjectLayers(this GameObject go, int newLayer)
	{
		Transform[] componentsInChildren = go.GetComponentsInChildren<Transform>();
		for (int i = 0; i < componentsInChildren.Length; i++)
		{
			componentsInChildren[i].gameObject.layer = newLayer;
		}
	}

	public static void SetChildObjectLayers(this Transform transform, int newLayer)
	{
		HelperFunctions.SetChildObjectLayers(transform.gameObject, newLayer);
	}

	public static T FindComponentUpwards<T>(this GameObject go) where T : Component
	{
		return HelperFunctions.FindComponentUpwards<T>(go.transform, false);
	}

	/// <summary>
	/// The default range 30 is compared squared, as 900. Unlike CheckSquareSimulationRange, this
	/// returns true when there is no main camera.
	/// </summary>
	public static bool InRangeOfCamera(this Transform trans, float range = 30f)
	{
		if (HelperFunctions._mainCamera == null)
		{
			HelperFunctions._mainCamera = Camera.main;
		}
		if (HelperFunctions._mainCamera != null)
		{
			return ((HelperFunctions._mainCamera.transform.position - trans.position).sqrMagnitude < range * range);
		}
		else
		{
			return true;
		}
	}

	public static List<T> FindComponentsInChildren<T>(this Component comp) where T : Component
	{
		return HelperFunctions.FindComponentsInChildrenInternal<T>(comp.transform, null);
	}

	/// <summary>
	/// Trace for B under A under R: first B's whole subtree is searched (ignore is B itself, never
	/// its own child). Then A and A's other children are searched, skipping B's branch. Then R,
	/// skipping A's branch. Without checkSiblings, only A and R themselves are checked after B's
	/// subtree.
	/// </summary>
	private static T FindComponentRecursive<T>(Transform parent, bool checkSiblings) where T : Component
	{
		Transform transform = parent;
		Transform previous = transform;
		while (transform != null)
		{
			T component;
			if (checkSiblings || previous == transform)
			{
				component = HelperFunctions.FindComponentInChildrenInternal<T>(transform, previous);
				if (component != null)
				{
					return component;
				}
			}
			else
			{
				component = transform.GetComponent<T>();
				if (component != null)
				{
					return component;
				}
			}
			previous = transform;
			transform = transform.parent;
		}
		return default(T);
	}

	public static bool EqualsOrIsDeepChildOf(this Transform trans, Transform other)
	{
		return trans == other || trans.IsDeepChildOf(other);
	}

	/// <summary>
	/// Strict descendant test: it checks each ancestor's parent, so a transform is not a deep child
	/// of itself. A null other always gives false.
	/// </summary>
	public static bool IsDeepChildOf(this Transform trans, Transform other)
	{
		if (other == null)
		{
			return false;
		}
		else
		{
			Transform transform = trans;
			while (transform != null)
			{
				if (transform.parent == other)
				{
					return true;
				}
				transform = transform.parent;
			}
			return false;
		}
	}

	/// <summary>
	/// Same walk as FindComponentRecursive, but it gathers every match instead of stopping at the
	/// first. With checkSiblings, it ends up covering every active object under the topmost
	/// ancestor, nearest levels first.
	/// </summary>
	private static List<T> FindComponentsRecursive<T>(Transform parent, bool checkSiblings) where T : Component
	{
		List<T> list = new List<T>();
		Transform transform = parent;
		Transform previous = transform;
		while (transform != null)
		{
			if (checkSiblings || previous == transform)
			{
				list.AddRange(HelperFunctions.FindComponentsInChildrenInternal<T>(transform, previous));
			}
			else
			{
				list.AddRange(transform.GetComponents<T>());
			}
			previous = transform;
			transform = transform.parent;
		}
		return list;
	}

	/// <summary>
	/// Uses the three-step self, children, ancestors search, not the sibling-aware walk.
	/// </summary>
	public static T FindComponent<T>(this GameObject obj) where T : Component
	{
		return obj.transform.FindComponent<T>();
	}

	/// <summary>
	/// Passes checkSiblings true, so the result spans the whole active tree under the root.
	/// </summary>
	public static List<T> FindComponents<T>(this GameObject obj) where T : Component
	{
		return obj.transform.FindComponents<T>(true);
	}

	/// <summary>
	/// Returns the existing T when there is one, so repeated calls never stack duplicates.
	/// </summary>
	public static T EnsureComponent<T>(this Component comp) where T : Component
	{
		T t = comp.GetComponent<T>();
		if (t == null)
		{
			t = comp.gameObject.AddComponent<T>();
		}
		return t;
	}

	public static T EnsureComponent<T>(this GameObject obj) where T : Component
	{
		return obj.transform.EnsureComponent<T>();
	}

	/// <summary>
	/// Returns true only when a component had to be added. In both cases, component holds the
	/// instance now on the object.
	/// </summary>
	public static bool TryEnsureComponent<T>(this Component comp, out T component) where T : Component
	{
		component = comp.GetComponent<T>();
		if (component == null)
		{
			component = comp.gameObject.AddComponent<T>();
			return true;
		}
		else
		{
			return false;
		}
	}

	public static bool TryEnsureComponent<T>(this GameObject obj, out T component) where T : Component
	{
		return obj.transform.TryEnsureComponent(out component);
	}

	/// <summary>
	/// Recurses through every child via GetChild, inactive ones included. Only transforms tagged
	/// exactly "Untagged" are changed, so existing tags survive.
	/// </summary>
	public static void TagUntaggedTransforms(Transform trans, string newTag)
	{
		if (trans.tag == "Untagged")
		{
			trans.tag = newTag;
		}
		for (int i = 0; i < trans.childCount; i++)
		{
			Transform child = trans.GetChild(i);
			HelperFunctions.TagUntaggedTransforms(child, newTag);
		}
	}

	/// <summary>
	/// A delay of zero or less waits only until the end of the current frame. Deactivating or
	/// destroying the MonoBehaviour that runs this coroutine stops it, and the action then never
	/// runs.
	/// </summary>
	private static System.Collections.IEnumerator DelayAction(Action action, float delay, bool useUnscaledTime = false)
	{
		if (delay > 0f)
		{
			if (useUnscaledTime)
			{
				yield return new WaitForSecondsRealtime(delay);
			}
			else
			{
				yield return new WaitForSeconds(delay);
			}
		}
		else
		{
			yield return new WaitForEndOfFrame();
		}
		action();
	}

	/// <summary>
	/// Scaled time: with Time.timeScale at 0, WaitForSeconds never completes, so the action waits
	/// until time resumes.
	/// </summary>
	public static void DelayAction(this MonoBehaviour behaviour, Action action, float delay = 0f)
	{
		behaviour.StartCoroutine(HelperFunctions.DelayAction(action, delay, false));
	}

	/// <summary>
	/// Uses WaitForSecondsRealtime, so the delay ignores Time.timeScale.
	/// </summary>
	public static void DelayActionUnscaled(this MonoBehaviour behaviour, Action action, float delay = 0f)
	{
		behaviour.StartCoroutine(HelperFunctions.DelayAction(action, delay, true));
	}

	/// <summary>
	/// Case-insensitive name match that returns the first hit in GetComponentsInChildren order.
	/// parent itself can match, and inactive children are not searched. A null parent yields null.
	/// </summary>
	public static Transform FindChildObject(this Transform parent, string name)
	{
		if (parent == null)
		{
			return null;
		}
		else
		{
			Transform[] componentsInChildren = parent.GetComponentsInChildren<Transform>();
			for (int i = 0; i < componentsInChildren.Length; i++)
			{
				if (string.Compare(componentsInChildren[i].name, name, StringComparison.OrdinalIgnoreCase) == 0)
				{
					return componentsInChildren[i];
				}
			}
			return null;
		}
	}

	/// <summary>
	/// Same case-insensitive search as FindChildObject, with parent itself included. It
	/// dereferences parent directly.
	/// </summary>
	public static Transform FindChildObjectRecursive(this Transform parent, string name)
	{
		foreach (Transform transform in parent.GetComponentsInChildren<Transform>())
		{
			if (string.Compare(transform.name, name, StringComparison.OrdinalIgnoreCase) == 0)
			{
				return transform;
			}
		}
		return null;
	}

	/// <summary>
	/// Sums ShimmerSpawnCount over every IGrantShimmers MonoBehaviour in the prefab, root included.
	/// A null prefab gives 0.
	/// </summary>
	public static int CountShimmersInPrefab(GameObject prefab)
	{
		int shimmerCount = 0;
		if (prefab != null)
		{
			List<IGrantShimmers> interfacesInChildren = prefab.GetInterfacesInChildren<IGrantShimmers>();
			for (int i = 0; i < interfacesInChildren.Count; i++)
			{
				shimmerCount += interfacesInChildren[i].ShimmerSpawnCount;
			}
		}
		return shimmerCount;
	}

	/// <summary>
	/// Uses the same IGrantShimmers components, but sums SpecialSpawnCount instead.
	/// </summary>
	public static int CountSpecialsInPrefab(GameObject prefab)
	{
		int specialCount = 0;
		if (prefab != null)
		{
			List<IGrantShimmers> interfacesInChildren = prefab.GetInterfacesInChildren<IGrantShimmers>();
			for (int i = 0; i < interfacesInChildren.Count; i++)
			{
				specialCount += interfacesInChildren[i].SpecialSpawnCount;
			}
		}
		return specialCount;
	}

	public static int CountShimmersInPrefab(string prefabPath)
	{
		// Prefixes the path with "Prefabs/". An empty path, or a load that is not a GameObject
		// (the as cast gives null), results in 0.
		return (!string.IsNullOrEmpty(prefabPath)) ? HelperFunctions.CountShimmersInPrefab(ResourceLoader.Load("Prefabs/" + prefabPath) as GameObject) : 0;
	}

	public static int CountSpecialsInPrefab(string prefabPath)
	{
		return (!string.IsNullOrEmpty(prefabPath)) ? HelperFunctions.CountSpecialsInPrefab(ResourceLoader.Load("Prefabs/" + prefabPath) as GameObject) : 0;
	}

	/// <summary>
	/// Only MonoBehaviour-derived components are tested against T. The second pass adds matching
	/// components on the object itself that the first pass did not return, and Contains keeps the
	/// list free of duplicates.
	/// </summary>
	public static List<T> GetInterfacesInChildren<T>(this Component comp) where T : class
	{
		List<T> list = new List<T>();
		MonoBehaviour[] componentsInChildren = comp.GetComponentsInChildren<MonoBehaviour>();
		for (int i = 0; i < componentsInChildren.Length; i++)
		{
			T t = componentsInChildren[i] as T;
			if (t != null)
			{
				list.Add(t);
			}
		}
		componentsInChildren = comp.GetComponents<MonoBehaviour>();
		for (int j = 0; j < componentsInChildren.Length; j++)
		{
			T t2 = componentsInChildren[j] as T;
			if (t2 != null && !list.Contains(t2))
			{
				list.Add(t2);
			}
		}
		return list;
	}

	public static List<T> GetInterfacesInChildren<T>(this GameObject go) where T : class
	{
		return go.transform.GetInterfacesInChildren<T>();
	}

	/// <summary>
	/// FindObjectsOfType scans the whole loaded scene and returns active objects only.
	/// </summary>
	public static List<T> FindAllObjectsWithInterface<T>() where T : class
	{
		List<T> list = new List<T>();
		MonoBehaviour[] behaviours = UnityEngine.Object.FindObjectsOfType<MonoBehaviour>();
		for (int i = 0; i < behaviours.Length; i++)
		{
			T t = behaviours[i] as T;
			if (t != null)
			{
				list.Add(t);
			}
		}
		return list;
	}

	/// <summary>
	/// Sets enabled now and restores the opposite value after the delay. The coroutine runs on comp
	/// itself; disabling a MonoBehaviour does not stop its coroutines, so a temporary disable still
	/// re-enables it.
	/// </summary>
	public static void TemporaryStateToggle(this MonoBehaviour comp, bool toggleState, float delay)
	{
		comp.enabled = toggleState;
		comp.DelayAction(delegate()
		{
			comp.enabled = !toggleState;
		}, delay);
	}

	/// <summary>
	/// Filters in order: active in hierarchy (unless requireGameObjectActive is false), then
	/// triggers (only when skipTriggers is set). Colliders on inactive objects are not returned by
	/// FindComponentsInChildren in the first place.
	/// </summary>
	public static void ToggleAllColliders(this Transform self, bool state, bool requireGameObjectActive = true, bool skipTriggers = false)
	{
		if (self != null)
		{
			List<Collider> colliders = self.FindComponentsInChildren<Collider>();
			for (int i = 0; i < colliders.Count; i++)
			{
				if (!requireGameObjectActive || colliders[i].gameObject.activeInHierarchy)
				{
					if (!skipTriggers || !colliders[i].isTrigger)
					{
						colliders[i].enabled = state;
					}
				}
			}
		}
	}

	/// <summary>
	/// Pairs every enabled, active collider under self with every enabled, active collider under
	/// other, n by m calls. With state true, those pairs stop colliding. Passing the same transform
	/// for both does nothing.
	/// </summary>
	public static void ToggleIgnoreCollision(this Transform self, Transform other, bool state, bool ignoreTriggers = false)
	{
		if (self != other)
		{
			List<Collider> colliders = self.FindComponentsInChildren<Collider>();
			List<Collider> otherColliders = other.FindComponentsInChildren<Collider>();
			for (int i = 0; i < colliders.Count; i++)
			{
				if (colliders[i].enabled && colliders[i].gameObject.activeInHierarchy)
				{
					if (!ignoreTriggers || !colliders[i].isTrigger)
					{
						for (int j = 0; j < otherColliders.Count; j++)
						{
							if (otherColliders[j].enabled && otherColliders[j].gameObject.activeInHierarchy)
							{
								if (!ignoreTriggers || !otherColliders[j].isTrigger)
								{
									UnityEngine.Physics.IgnoreCollision(colliders[i], otherColliders[j], state);
								}
							}
						}
					}
				}
			}
		}
	}

	/// <summary>
	/// Applies before as soon as the coroutine starts and after once the scaled delay has passed.
	/// </summary>
	private static System.Collections.IEnumerator ToggleValueRoutine<T>(Action<T> setFunction, T before, T after, float afterDelay)
	{
		setFunction(before);
		yield return new WaitForSeconds(afterDelay);
		setFunction(after);
	}

	public static void ToggleValue<T>(Action<T> setFunction, T before, T after, float afterDelay)
	{
		// Runs on StaticCoroutine.Do rather than a caller's MonoBehaviour.
		StaticCoroutine.Do(HelperFunctions.ToggleValueRoutine<T>(setFunction, before, after, afterDelay));
	}

	public static void ToggleCollider(Collider collider, bool before, bool after, float afterDelay)
	{
		// The lambda captures collider, so the delayed write targets the same instance.
		HelperFunctions.ToggleValue<bool>(delegate(bool v)
		{
			collider.enabled = v;
		}, before, after, afterDelay);
	}

	public static SurfaceSettings GetSurfaceSettings(this Component comp)
	{
		return comp.gameObject.GetSurfaceSettings();
	}

	/// <summary>
	/// Only checks a SurfaceModifier on this exact object, not on its parents. Without one, it
	/// falls back to the Normal surface settings.
	/// </summary>
	public static SurfaceSettings GetSurfaceSettings(this GameObject obj)
	{
		SurfaceModifier component = obj.GetComponent<SurfaceModifier>();
		if (component != null)
		{
			return component.CombinedSettings;
		}
		else
		{
			return SurfaceModifier.GetSurfaceSettings(SurfaceType.Normal);
		}
	}

	public static Vector3 CalculateLaunchVelocity(this Component comp, Vector3 position, bool highArc = true, float minimumSpeed = HelperFunctions.MinLaunchSpeed, float maximumSpeed = HelperFunctions.MaxLaunchSpeed)
	{
		// Gravity is passed as a positive magnitude. For example, a gravity of (0, -9.81, 0) is
		// passed as 9.81. Speeds default to a range of 5 to 1000.
		return Ballistics.CalculateLaunchVelocity(comp.transform.position, position, -UnityEngine.Physics.gravity.y, minimumSpeed, maximumSpeed, highArc);
	}

	/// <summary>
	/// Skips missing or kinematic bodies. It replaces the body's velocity outright rather than
	/// adding to it.
	/// </summary>
	public static void LaunchAt(this Component comp, Vector3 position, bool highArc = true, float minimumSpeed = HelperFunctions.MinLaunchSpeed)
	{
		Rigidbody component = comp.GetComponent<Rigidbody>();
		if (component != null && !component.isKinematic)
		{
			component.velocity = HelperFunctions.CalculateLaunchVelocity(comp, position, highArc, minimumSpeed, HelperFunctions.MaxLaunchSpeed);
		}
	}

	public static void LaunchAndHitExactTime(this Component comp, Vector3 target, float time)
	{
		Rigidbody component = comp.GetComponent<Rigidbody>();
		if (component != null && !component.isKinematic)
		{
			// This Ballistics overload solves for a flight time instead of a speed range.
			component.velocity = Ballistics.CalculateLaunchVelocity(comp.transform.position, target, -UnityEngine.Physics.gravity.y, time);
		}
	}

	/// <summary>
	/// Uses the first MeshFilter found, this object first. The mesh's local bounds center is mapped
	/// through comp's own transform. Falls back to the pivot position when there is no mesh.
	/// </summary>
	public static Vector3 GetCenter(this Component comp)
	{
		MeshFilter componentInChildren = comp.GetComponentInChildren<MeshFilter>();
		if (componentInChildren != null && componentInChildren.sharedMesh != null)
		{
			return comp.transform.TransformPoint(componentInChildren.sharedMesh.bounds.center);
		}
		else
		{
			return comp.transform.position;
		}
	}

	public static void MoveToGameObject(this GameObject source, GameObject target, float duration)
	{
		// Does nothing for missing objects or a zero duration. Each call adds another
		// MoveToTransform component to source.
		if (!(source == null || target == null || duration == 0f))
		{
			source.AddComponent<MoveToTransform>().Setup(target.transform, duration);
		}
	}

	public static void FadeCamera(CameraMotor.eFadeDirection fadeDirection, float duration)
	{
		// Acts on the first CameraMotor found in the scene, and does nothing when there is none.
		CameraMotor cameraMotor = UnityEngine.Object.FindObjectOfType<CameraMotor>();
		if (cameraMotor != null)
		{
			if (fadeDirection == CameraMotor.eFadeDirection.In)
			{
				cameraMotor.FadeIn(duration, 0f, true);
			}
			else
			{
				cameraMotor.FadeOut(duration, 0f, true);
			}
		}
	}

	public static T RandomSample<T>(this List<T> list)
	{
		if (list.Count > 0)
		{
			// Random.Range with int arguments excludes the maximum, so the index runs from 0 to
			// Count minus 1. An empty list returns default(T).
			return list[UnityEngine.Random.Range(0, list.Count)];
		}
		else
		{
			return default(T);
		}
	}

	public static float CalculateSineLerpProgress(float ratio)
	{
		// Sine ease-in-out on a clamped ratio: 0 gives sin(-π/2), so 0; 0.5 gives 0.5; 1 gives 1.
		return (Mathf.Sin((Mathf.Clamp01(ratio) - 0.5f) * Mathf.PI) + 1f) * 0.5f;
	}

	public static float AngleSigned(Vector3 v1, Vector3 v2, Vector3 n)
	{
		// Atan2 of the triple product and the dot product gives a signed angle between -180 and
		// 180 degrees, and 57.29578 converts radians to degrees. Example: v1 on x, v2 on z, n on y
		// gives a cross product of (0, -1, 0), so atan2(-1, 0) = -90.
		return Mathf.Atan2(Vector3.Dot(n, Vector3.Cross(v1, v2)), Vector3.Dot(v1, v2)) * 57.29578f;
	}

	/// <summary>
	/// Clamps each axis separately. Example: (0, 0, 0) toward (10, 1, 0) with (2, 2, 2) gives (2,
	/// 1, 0).
	/// </summary>
	public static Vector3 MoveTowards(this Vector3 self, Vector3 target, Vector3 maximumMovement)
	{
		return new Vector3
		{
			x = Mathf.MoveTowards(self.x, target.x, maximumMovement.x),
			y = Mathf.MoveTowards(self.y, target.y, maximumMovement.y),
			z = Mathf.MoveTowards(self.z, target.z, maximumMovement.z)
		};
	}

	public static Transform TopLevelParent(this GameObject go)
	{
		Transform transform = go.transform;
		while (transform.parent != null)
		{
			transform = transform.parent;
		}
		return transform;
	}

	public static Transform TopLevelParent(this Transform transform)
	{
		Transform current = transform;
		while (current.parent != null)
		{
			current = current.parent;
		}
		return current;
	}

	/// <summary>
	/// Counts parent steps to the root: the root gives 0 and its direct child gives 1.
	/// </summary>
	public static int TopLevelParentDepth(this Transform transform)
	{
		int depth = 0;
		Transform current = transform;
		while (current.parent != null)
		{
			current = current.parent;
			depth++;
		}
		return depth;
	}

	public static void AddExplosionForce(Vector3 position, float radius, float force)
	{
		Collider[] colliders = UnityEngine.Physics.OverlapSphere(position, radius);
		List<Rigidbody> bodies = new List<Rigidbody>();
		// Colliders are reduced to distinct non-kinematic bodies, so a body with several colliders
		// in range is pushed only once.
		foreach (Collider comp in colliders)
		{
			Rigidbody rigidbody = HelperFunctions.FindComponentUpwards<Rigidbody>(comp, false);
			if (!(rigidbody == null || rigidbody.isKinematic))
			{
				if (!bodies.Contains(rigidbody))
				{
					bodies.Add(rigidbody);
				}
			}
		}
		for (int j = 0; j < bodies.Count; j++)
		{
			Rigidbody body = bodies[j];
			float appliedForce = force;
			// Bodies lighter than 1 get proportionally less impulse. For example, a force of 10 on
			// mass 0.5 becomes 5; masses of 1 or more get the full force.
			if (body.mass < 1f)
			{
				appliedForce *= body.mass;
			}
			body.AddExplosionForce(appliedForce, position, radius, 1f, ForceMode.Impulse);
		}
	}

	/// <summary>
	/// Skips triggers, source and its descendants, kinematic bodies, and anything with a
	/// PlayerController on the collider or an ancestor. There is no per-body deduplication, so a
	/// body gets one impulse for every non-trigger collider it has in range.
	/// </summary>
	public static void ForceInRadius(Vector3 position, float radius, float force, GameObject source = null, float upwardsModifier = 0.25f)
	{
		Collider[] colliders = UnityEngine.Physics.OverlapSphere(position, radius);
		foreach (Collider collider in colliders)
		{
			if (!collider.isTrigger)
			{
				if (source != null)
				{
					if (collider.transform == source.transform)
					{
						continue;
					}
					if (collider.transform.IsDeepChildOf(source.transform))
					{
						continue;
					}
					if (collider.gameObject == source || collider.transform.IsDeepChildOf(source.transform))
					{
						continue;
					}
				}
				Rigidbody rigidbody = HelperFunctions.FindComponentUpwards<Rigidbody>(collider, false);
				if (rigidbody != null)
				{
					if (!rigidbody.isKinematic)
					{
						if (HelperFunctions.FindComponentUpwards<PlayerController>(collider, false) == null)
						{
							rigidbody.AddExplosionForce(force, position, radius, upwardsModifier, ForceMode.Impulse);
						}
					}
				}
			}
		}
	}

	/// <summary>
	/// Centers the radius on go's own position.
	/// </summary>
	public static void DamageInRadius(this GameObject go, float radius, bool damagesPlayer = true, DamageType damageType = DamageType.Default, GameObject source = null)
	{
		go.DamageInRadius(go.transform.position, radius, damagesPlayer, damageType, source);
	}

	public static void DamageInRadius(this GameObject go, Vector3 position, float radius, bool damagesPlayer = true, DamageType damageType = DamageType.Default, GameObject source = null)
	{
		Collider[] colliders = UnityEngine.Physics.OverlapSphere(position, radius);
		// One event instance is built once and sent to every hit collider. An object with several
		// colliders in range receives it once per collider.
		DamageInteractionEvent damageEvent = new DamageInteractionEvent(go.transform, damageType, 1, DeathType.Damage, default(Vector3), 0f, false, NPCElement.EnemyType.Unknown);
		for (int i = 0; i < colliders.Length; i++)
		{
			Collider collider = colliders[i];
			if (!collider.isTrigger)
			{
				if (collider.transform != go.transform)
				{
					if (!collider.transform.IsDeepChildOf(go.transform))
					{
						if (source != null)
						{
							if (collider.gameObject == source || collider.transform.IsDeepChildOf(source.transform))
							{
								continue;
							}
						}
						// With damagesPlayer false, colliders under a PlayerController are
						// skipped.
						if (!(!damagesPlayer && HelperFunctions.FindComponentUpwards<PlayerController>(collider, false) != null))
						{
							collider.SendEvent(damageEvent);
						}
					}
				}
			}
		}
	}

	public static bool IsAnythingBelowPoint(Vector3 position, float maximumDistance = 4f)
	{
		// Casts straight down a default of 4 units and reports any hit.
		return UnityEngine.Physics.Raycast(position, Vector3.down, maximumDistance);
	}

	/// <summary>
	/// Tests the collider's axis-aligned bounds against the camera frustum, so occlusion is not
	/// considered. Returns false when no main camera exists.
	/// </summary>
	public static bool IsVisible(this Collider collider)
	{
		if (HelperFunctions._mainCamera == null)
		{
			HelperFunctions._mainCamera = Camera.main;
		}
		if (HelperFunctions._mainCamera == null)
		{
			return false;
		}
		else
		{
			Plane[] planes = GeometryUtility.CalculateFrustumPlanes(HelperFunctions._mainCamera);
			return GeometryUtility.TestPlanesAABB(planes, collider.bounds);
		}
	}

	public static void DrawGizmoWireCircle(Vector3 position, float radius)
	{
	}

	public static void DrawGizmoWireCircle(Vector3 position, float radius, Quaternion rotation)
	{
	}

	/// <summary>
	/// Squared distance: 3600 is 60 squared.
	/// </summary>
	public const float VisualSimSquareDistance = 3600f;

	public const float MinLaunchSpeed = 5f;

	public const float LaunchSpeedStep = 5f;

	public const float MaxLaunchSpeed = 1000f;

	/// <summary>
	/// Camera cache shared by CheckSquareSimulationRange, InRangeOfCamera and IsVisible.
	/// </summary>
	private static Camera _mainCamera;

	public enum BlinkRate
	{
		/// <summary>
		/// Off maps to a blink speed of 0 in SetBlinkParam.
		/// </summary>
		Off,
		Slow,
		Medium,
		Fast
	}
}
