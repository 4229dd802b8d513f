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
	public static CurveTrackingCamera CopyComponent(CurveTrackingCamera source, GameObject dest)
	{
		bool flag = source != null && dest != null;
		if (flag)
		{
			Type type = typeof(CurveTrackingCamera);
			CurveTrackingCamera curveTrackingCamera = dest.AddComponent<CurveTrackingCamera>();
			foreach (FieldInfo fieldInfo in type.GetFields(BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic))
			{
				try
				{
					bool flag2 = fieldInfo.IsPrivate && !fieldInfo.GetCustomAttributes(typeof(SerializeField), true).Any<object>();
					if (!flag2)
					{
						FieldInfo fieldInfo2 = fieldInfo;
						fieldInfo2.SetValue(curveTrackingCamera, fieldInfo.GetValue(source));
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

	public static FramingCamera CopyComponent(FramingCamera source, GameObject dest)
	{
		bool flag = source != null && dest != null;
		if (flag)
		{
			Type type = typeof(FramingCamera);
			FramingCamera framingCamera = dest.GetComponent<FramingCamera>();
			bool flag2 = framingCamera == null;
			if (flag2)
			{
				framingCamera = dest.AddComponent<FramingCamera>();
			}
			foreach (FieldInfo fieldInfo in type.GetFields(BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic))
			{
				try
				{
					bool flag3 = fieldInfo.IsPrivate && !fieldInfo.GetCustomAttributes(typeof(SerializeField), true).Any<object>();
					if (!flag3)
					{
						FieldInfo fieldInfo2 = fieldInfo;
						fieldInfo2.SetValue(framingCamera, fieldInfo.GetValue(source));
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

	public static TrackingCamera CopyComponent(TrackingCamera source, GameObject dest)
	{
		bool flag = source != null && dest != null;
		if (flag)
		{
			Type type = typeof(TrackingCamera);
			TrackingCamera trackingCamera = dest.AddComponent<TrackingCamera>();
			foreach (FieldInfo fieldInfo in type.GetFields(BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic))
			{
				try
				{
					bool flag2 = fieldInfo.IsPrivate && !fieldInfo.GetCustomAttributes(typeof(SerializeField), true).Any<object>();
					if (!flag2)
					{
						FieldInfo fieldInfo2 = fieldInfo;
						fieldInfo2.SetValue(trackingCamera, fieldInfo.GetValue(source));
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

	private static bool CheckSquareSimulationRange(Vector3 position, float squareRange)
	{
		bool flag = HelperFunctions._mainCamera == null;
		if (flag)
		{
			HelperFunctions._mainCamera = Camera.main;
		}
		return HelperFunctions._mainCamera != null && (HelperFunctions._mainCamera.transform.position - position).sqrMagnitude < squareRange;
	}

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

	public static void SetBlinkParam(this GameObject go, BlinkRate rate)
	{
		float num = 0f;
		switch (rate)
		{
		case BlinkRate.Slow:
			num = 1f;
			break;
		case BlinkRate.Medium:
			num = 2f;
			break;
		case BlinkRate.Fast:
			num = 3f;
			break;
		}
		go.SetBlinkParam(num);
	}

	public static bool ShouldVisuallySimulate(this Component comp)
	{
		return HelperFunctions.CheckSquareSimulationRange(comp.transform.position, 3600f);
	}

	public static bool ShouldVisuallySimulate(this Component comp, float rangeOverride)
	{
		return HelperFunctions.CheckSquareSimulationRange(comp.transform.position, rangeOverride * rangeOverride);
	}

	public static Component CopyComponent(Component source, GameObject dest)
	{
		bool flag = source != null && dest != null;
		if (flag)
		{
			Type type = source.GetType();
			Component component = dest.AddComponent(type);
			foreach (FieldInfo fieldInfo in type.GetFields(BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic))
			{
				try
				{
					bool flag2 = fieldInfo.IsPrivate && fieldInfo.GetCustomAttributes(typeof(SerializeField), true).Length == 0;
					if (!flag2)
					{
						FieldInfo fieldInfo2 = fieldInfo;
						fieldInfo2.SetValue(component, fieldInfo.GetValue(source));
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
					bool flag3 = !propertyInfo.CanWrite;
					if (!flag3)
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

	public static T FindComponent<T>(this Component comp) where T : Component
	{
		Transform transform = comp.transform;
		T component = transform.GetComponent<T>();
		bool flag = component != null;
		T result;
		if (flag)
		{
			result = component;
		}
		else
		{
			component = transform.GetComponentInChildren<T>();
			bool flag2 = component != null;
			if (flag2)
			{
				result = component;
			}
			else
			{
				result = HelperFunctions.FindComponentUpwards<T>(comp, false);
			}
		}
		return result;
	}

	public static T FindComponent<T>(this Component comp, bool checkSiblings) where T : Component
	{
		return (comp != null) ? HelperFunctions.FindComponentRecursive<T>(comp.transform, checkSiblings) : null;
	}

	public static List<T> FindComponents<T>(this Component comp, bool checkSiblings = true) where T : Component
	{
		return HelperFunctions.FindComponentsRecursive<T>(comp.transform, checkSiblings);
	}

	private static T FindComponentInChildrenInternal<T>(Transform parent, Transform ignore = null) where T : Component
	{
		T component = parent.GetComponent<T>();
		bool flag = component != null;
		T result;
		if (flag)
		{
			result = component;
		}
		else
		{
			for (int i = 0; i < parent.childCount; i++)
			{
				Transform child = parent.GetChild(i);
				bool flag2 = child != ignore;
				if (flag2)
				{
					component = HelperFunctions.FindComponentInChildrenInternal<T>(child, null);
					bool flag3 = component != null;
					if (flag3)
					{
						return component;
					}
				}
			}
			result = default(T);
		}
		return result;
	}

	public static T FindComponentInChildren<T>(this Component comp) where T : Component
	{
		return HelperFunctions.FindComponentInChildrenInternal<T>(comp.transform, null);
	}

	private static List<T> FindComponentsInChildrenInternal<T>(Transform parent, Transform ignore = null) where T : Component
	{
		List<T> list = new List<T>();
		list.AddRange(parent.GetComponentsInChildren<T>().Where((T c) => ignore == null || ignore == parent || !c.transform.EqualsOrIsDeepChildOf(ignore)));
		return list;
	}

	public static T FindComponentUpwards<T>(this Component comp, bool stopAtBody = false) where T : Component
	{
		bool flag = comp == null;
		T result;
		if (flag)
		{
			result = default(T);
		}
		else
		{
			Transform transform = comp.transform;
			while (transform != null)
			{
				T component = transform.GetComponent<T>();
				bool flag2 = component != null;
				if (flag2)
				{
					return component;
				}
				bool flag3 = stopAtBody && transform.GetComponent<Rigidbody>() != null;
				if (flag3)
				{
					break;
				}
				transform = transform.parent;
			}
			result = default(T);
		}
		return result;
	}

	public static List<T> FindComponentsUpwards<T>(this Component comp) where T : Component
	{
		bool flag = comp == null;
		List<T> result;
		if (flag)
		{
			result = null;
		}
		else
		{
			List<T> list = new List<T>();
			Transform transform = comp.transform;
			while (transform != null)
			{
				T component = transform.GetComponent<T>();
				bool flag2 = component != null;
				if (flag2)
				{
					list.Add(component);
				}
				transform = transform.parent;
			}
			result = list;
		}
		return result;
	}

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

	public static bool InRangeOfCamera(this Transform trans, float range = 30f)
	{
		bool flag = HelperFunctions._mainCamera == null;
		if (flag)
		{
			HelperFunctions._mainCamera = Camera.main;
		}
		bool flag2 = HelperFunctions._mainCamera != null;
		bool result;
		if (flag2)
		{
			result = ((HelperFunctions._mainCamera.transform.position - trans.position).sqrMagnitude < range * range);
		}
		else
		{
			result = true;
		}
		return result;
	}

	public static List<T> FindComponentsInChildren<T>(this Component comp) where T : Component
	{
		return HelperFunctions.FindComponentsInChildrenInternal<T>(comp.transform, null);
	}

	private static T FindComponentRecursive<T>(Transform parent, bool checkSiblings) where T : Component
	{
		Transform transform = parent;
		Transform transform2 = transform;
		while (transform != null)
		{
			bool flag = checkSiblings || transform2 == transform;
			T component;
			if (flag)
			{
				component = HelperFunctions.FindComponentInChildrenInternal<T>(transform, transform2);
				bool flag2 = component != null;
				if (flag2)
				{
					return component;
				}
			}
			else
			{
				component = transform.GetComponent<T>();
				bool flag3 = component != null;
				if (flag3)
				{
					return component;
				}
			}
			transform2 = transform;
			transform = transform.parent;
		}
		return default(T);
	}

	public static bool EqualsOrIsDeepChildOf(this Transform trans, Transform other)
	{
		return trans == other || trans.IsDeepChildOf(other);
	}

	public static bool IsDeepChildOf(this Transform trans, Transform other)
	{
		bool flag = other == null;
		bool result;
		if (flag)
		{
			result = false;
		}
		else
		{
			Transform transform = trans;
			while (transform != null)
			{
				bool flag2 = transform.parent == other;
				if (flag2)
				{
					return true;
				}
				transform = transform.parent;
			}
			result = false;
		}
		return result;
	}

	private static List<T> FindComponentsRecursive<T>(Transform parent, bool checkSiblings) where T : Component
	{
		List<T> list = new List<T>();
		Transform transform = parent;
		Transform transform2 = transform;
		while (transform != null)
		{
			bool flag = checkSiblings || transform2 == transform;
			if (flag)
			{
				list.AddRange(HelperFunctions.FindComponentsInChildrenInternal<T>(transform, transform2));
			}
			else
			{
				list.AddRange(transform.GetComponents<T>());
			}
			transform2 = transform;
			transform = transform.parent;
		}
		return list;
	}

	public static T FindComponent<T>(this GameObject obj) where T : Component
	{
		return obj.transform.FindComponent<T>();
	}

	public static List<T> FindComponents<T>(this GameObject obj) where T : Component
	{
		return obj.transform.FindComponents<T>(true);
	}

	public static T EnsureComponent<T>(this Component comp) where T : Component
	{
		T t = comp.GetComponent<T>();
		bool flag = t == null;
		if (flag)
		{
			t = comp.gameObject.AddComponent<T>();
		}
		return t;
	}

	public static T EnsureComponent<T>(this GameObject obj) where T : Component
	{
		return obj.transform.EnsureComponent<T>();
	}

	public static bool TryEnsureComponent<T>(this Component comp, out T component) where T : Component
	{
		component = comp.GetComponent<T>();
		bool flag = component == null;
		bool result;
		if (flag)
		{
			component = comp.gameObject.AddComponent<T>();
			result = true;
		}
		else
		{
			result = false;
		}
		return result;
	}

	public static bool TryEnsureComponent<T>(this GameObject obj, out T component) where T : Component
	{
		return obj.transform.TryEnsureComponent(out component);
	}

	public static void TagUntaggedTransforms(Transform trans, string newTag)
	{
		bool flag = trans.tag == "Untagged";
		if (flag)
		{
			trans.tag = newTag;
		}
		for (int i = 0; i < trans.childCount; i++)
		{
			Transform child = trans.GetChild(i);
			HelperFunctions.TagUntaggedTransforms(child, newTag);
		}
	}

	private static System.Collections.IEnumerator DelayAction(Action action, float delay, bool useUnscaledTime = false)
	{
		bool flag = delay > 0f;
		if (flag)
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
		yield break;
	}

	public static void DelayAction(this MonoBehaviour behaviour, Action action, float delay = 0f)
	{
		behaviour.StartCoroutine(HelperFunctions.DelayAction(action, delay, false));
	}

	public static void DelayActionUnscaled(this MonoBehaviour behaviour, Action action, float delay = 0f)
	{
		behaviour.StartCoroutine(HelperFunctions.DelayAction(action, delay, true));
	}

	public static Transform FindChildObject(this Transform parent, string name)
	{
		bool flag = parent == null;
		Transform result;
		if (flag)
		{
			result = null;
		}
		else
		{
			Transform[] componentsInChildren = parent.GetComponentsInChildren<Transform>();
			for (int i = 0; i < componentsInChildren.Length; i++)
			{
				bool flag2 = string.Compare(componentsInChildren[i].name, name, StringComparison.OrdinalIgnoreCase) == 0;
				if (flag2)
				{
					return componentsInChildren[i];
				}
			}
			result = null;
		}
		return result;
	}

	public static Transform FindChildObjectRecursive(this Transform parent, string name)
	{
		foreach (Transform transform in parent.GetComponentsInChildren<Transform>())
		{
			bool flag = string.Compare(transform.name, name, StringComparison.OrdinalIgnoreCase) == 0;
			if (flag)
			{
				return transform;
			}
		}
		return null;
	}

	public static int CountShimmersInPrefab(GameObject prefab)
	{
		int num = 0;
		bool flag = prefab != null;
		if (flag)
		{
			List<IGrantShimmers> interfacesInChildren = prefab.GetInterfacesInChildren<IGrantShimmers>();
			for (int i = 0; i < interfacesInChildren.Count; i++)
			{
				num += interfacesInChildren[i].ShimmerSpawnCount;
			}
		}
		return num;
	}

	public static int CountSpecialsInPrefab(GameObject prefab)
	{
		int num = 0;
		bool flag = prefab != null;
		if (flag)
		{
			List<IGrantShimmers> interfacesInChildren = prefab.GetInterfacesInChildren<IGrantShimmers>();
			for (int i = 0; i < interfacesInChildren.Count; i++)
			{
				num += interfacesInChildren[i].SpecialSpawnCount;
			}
		}
		return num;
	}

	public static int CountShimmersInPrefab(string prefabPath)
	{
		bool flag = string.IsNullOrEmpty(prefabPath);
		return (!flag) ? HelperFunctions.CountShimmersInPrefab(ResourceLoader.Load("Prefabs/" + prefabPath) as GameObject) : 0;
	}

	public static int CountSpecialsInPrefab(string prefabPath)
	{
		bool flag = string.IsNullOrEmpty(prefabPath);
		return (!flag) ? HelperFunctions.CountSpecialsInPrefab(ResourceLoader.Load("Prefabs/" + prefabPath) as GameObject) : 0;
	}

	public static List<T> GetInterfacesInChildren<T>(this Component comp) where T : class
	{
		List<T> list = new List<T>();
		MonoBehaviour[] componentsInChildren = comp.GetComponentsInChildren<MonoBehaviour>();
		for (int i = 0; i < componentsInChildren.Length; i++)
		{
			T t = componentsInChildren[i] as T;
			bool flag = t != null;
			if (flag)
			{
				list.Add(t);
			}
		}
		componentsInChildren = comp.GetComponents<MonoBehaviour>();
		for (int j = 0; j < componentsInChildren.Length; j++)
		{
			T t2 = componentsInChildren[j] as T;
			bool flag2 = t2 != null && !list.Contains(t2);
			if (flag2)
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

	public static List<T> FindAllObjectsWithInterface<T>() where T : class
	{
		List<T> list = new List<T>();
		MonoBehaviour[] array = UnityEngine.Object.FindObjectsOfType<MonoBehaviour>();
		for (int i = 0; i < array.Length; i++)
		{
			T t = array[i] as T;
			bool flag = t != null;
			if (flag)
			{
				list.Add(t);
			}
		}
		return list;
	}

	public static void TemporaryStateToggle(this MonoBehaviour comp, bool toggleState, float delay)
	{
		comp.enabled = toggleState;
		comp.DelayAction(delegate()
		{
			comp.enabled = !toggleState;
		}, delay);
	}

	public static void ToggleAllColliders(this Transform self, bool state, bool requireGameObjectActive = true, bool skipTriggers = false)
	{
		bool flag = self != null;
		if (flag)
		{
			List<Collider> list = self.FindComponentsInChildren<Collider>();
			for (int i = 0; i < list.Count; i++)
			{
				bool flag2 = !requireGameObjectActive || list[i].gameObject.activeInHierarchy;
				if (flag2)
				{
					bool flag3 = !skipTriggers || !list[i].isTrigger;
					if (flag3)
					{
						list[i].enabled = state;
					}
				}
			}
		}
	}

	public static void ToggleIgnoreCollision(this Transform self, Transform other, bool state, bool ignoreTriggers = false)
	{
		bool flag = self != other;
		if (flag)
		{
			List<Collider> list = self.FindComponentsInChildren<Collider>();
			List<Collider> list2 = other.FindComponentsInChildren<Collider>();
			for (int i = 0; i < list.Count; i++)
			{
				bool flag2 = list[i].enabled && list[i].gameObject.activeInHierarchy;
				if (flag2)
				{
					bool flag3 = !ignoreTriggers || !list[i].isTrigger;
					if (flag3)
					{
						for (int j = 0; j < list2.Count; j++)
						{
							bool flag4 = list2[j].enabled && list2[j].gameObject.activeInHierarchy;
							if (flag4)
							{
								bool flag5 = !ignoreTriggers || !list2[j].isTrigger;
								if (flag5)
								{
									UnityEngine.Physics.IgnoreCollision(list[i], list2[j], state);
								}
							}
						}
					}
				}
			}
		}
	}

	private static System.Collections.IEnumerator ToggleValueRoutine<T>(Action<T> setFunction, T before, T after, float afterDelay)
	{
		setFunction(before);
		yield return new WaitForSeconds(afterDelay);
		setFunction(after);
		yield break;
	}

	public static void ToggleValue<T>(Action<T> setFunction, T before, T after, float afterDelay)
	{
		StaticCoroutine.Do(HelperFunctions.ToggleValueRoutine<T>(setFunction, before, after, afterDelay));
	}

	public static void ToggleCollider(Collider collider, bool before, bool after, float afterDelay)
	{
		HelperFunctions.ToggleValue<bool>(delegate(bool v)
		{
			collider.enabled = v;
		}, before, after, afterDelay);
	}

	public static SurfaceSettings GetSurfaceSettings(this Component comp)
	{
		return comp.gameObject.GetSurfaceSettings();
	}

	public static SurfaceSettings GetSurfaceSettings(this GameObject obj)
	{
		SurfaceModifier component = obj.GetComponent<SurfaceModifier>();
		bool flag = component != null;
		SurfaceSettings result;
		if (flag)
		{
			result = component.CombinedSettings;
		}
		else
		{
			result = SurfaceModifier.GetSurfaceSettings(SurfaceType.Normal);
		}
		return result;
	}

	public static Vector3 CalculateLaunchVelocity(this Component comp, Vector3 position, bool highArc = true, float minimumSpeed = 5f, float maximumSpeed = 1000f)
	{
		return Ballistics.CalculateLaunchVelocity(comp.transform.position, position, -UnityEngine.Physics.gravity.y, minimumSpeed, maximumSpeed, highArc);
	}

	public static void LaunchAt(this Component comp, Vector3 position, bool highArc = true, float minimumSpeed = 5f)
	{
		Rigidbody component = comp.GetComponent<Rigidbody>();
		bool flag = component != null && !component.isKinematic;
		if (flag)
		{
			component.velocity = HelperFunctions.CalculateLaunchVelocity(comp, position, highArc, minimumSpeed, 1000f);
		}
	}

	public static void LaunchAndHitExactTime(this Component comp, Vector3 target, float time)
	{
		Rigidbody component = comp.GetComponent<Rigidbody>();
		bool flag = component != null && !component.isKinematic;
		if (flag)
		{
			component.velocity = Ballistics.CalculateLaunchVelocity(comp.transform.position, target, -UnityEngine.Physics.gravity.y, time);
		}
	}

	public static Vector3 GetCenter(this Component comp)
	{
		MeshFilter componentInChildren = comp.GetComponentInChildren<MeshFilter>();
		bool flag = componentInChildren != null && componentInChildren.sharedMesh != null;
		Vector3 result;
		if (flag)
		{
			result = comp.transform.TransformPoint(componentInChildren.sharedMesh.bounds.center);
		}
		else
		{
			result = comp.transform.position;
		}
		return result;
	}

	public static void MoveToGameObject(this GameObject source, GameObject target, float duration)
	{
		bool flag = source == null || target == null || duration == 0f;
		if (!flag)
		{
			MoveToTransform moveToTransform = source.AddComponent<MoveToTransform>();
			moveToTransform.Setup(target.transform, duration);
		}
	}

	public static void FadeCamera(CameraMotor.eFadeDirection fadeDirection, float duration)
	{
		CameraMotor cameraMotor = UnityEngine.Object.FindObjectOfType<CameraMotor>();
		bool flag = cameraMotor != null;
		if (flag)
		{
			bool flag2 = fadeDirection == CameraMotor.eFadeDirection.In;
			if (flag2)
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
		bool flag = list.Count > 0;
		T result;
		if (flag)
		{
			result = list[UnityEngine.Random.Range(0, list.Count)];
		}
		else
		{
			result = default(T);
		}
		return result;
	}

	public static float CalculateSineLerpProgress(float ratio)
	{
		return (Mathf.Sin((Mathf.Clamp01(ratio) - 0.5f) * 3.14159274f) + 1f) * 0.5f;
	}

	public static float AngleSigned(Vector3 v1, Vector3 v2, Vector3 n)
	{
		return Mathf.Atan2(Vector3.Dot(n, Vector3.Cross(v1, v2)), Vector3.Dot(v1, v2)) * 57.29578f;
	}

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
		Transform transform2 = transform;
		while (transform2.parent != null)
		{
			transform2 = transform2.parent;
		}
		return transform2;
	}

	public static int TopLevelParentDepth(this Transform transform)
	{
		int num = 0;
		Transform transform2 = transform;
		while (transform2.parent != null)
		{
			transform2 = transform2.parent;
			num++;
		}
		return num;
	}

	public static void AddExplosionForce(Vector3 position, float radius, float force)
	{
		Collider[] array = UnityEngine.Physics.OverlapSphere(position, radius);
		List<Rigidbody> list = new List<Rigidbody>();
		foreach (Collider comp in array)
		{
			Rigidbody rigidbody = HelperFunctions.FindComponentUpwards<Rigidbody>(comp, false);
			bool flag = rigidbody == null || rigidbody.isKinematic;
			if (!flag)
			{
				bool flag2 = !list.Contains(rigidbody);
				if (flag2)
				{
					list.Add(rigidbody);
				}
			}
		}
		for (int j = 0; j < list.Count; j++)
		{
			Rigidbody rigidbody2 = list[j];
			float num = force;
			bool flag3 = rigidbody2.mass < 1f;
			if (flag3)
			{
				num *= rigidbody2.mass;
			}
			rigidbody2.AddExplosionForce(num, position, radius, 1f, ForceMode.Impulse);
		}
	}

	public static void ForceInRadius(Vector3 position, float radius, float force, GameObject source = null, float upwardsModifier = 0.25f)
	{
		Collider[] array = UnityEngine.Physics.OverlapSphere(position, radius);
		foreach (Collider collider in array)
		{
			bool isTrigger = collider.isTrigger;
			if (!isTrigger)
			{
				bool flag = source != null;
				if (flag)
				{
					bool flag2 = collider.transform == source.transform;
					if (flag2)
					{
						continue;
					}
					bool flag3 = collider.transform.IsDeepChildOf(source.transform);
					if (flag3)
					{
						continue;
					}
					bool flag4 = collider.gameObject == source || collider.transform.IsDeepChildOf(source.transform);
					if (flag4)
					{
						continue;
					}
				}
				Rigidbody rigidbody = HelperFunctions.FindComponentUpwards<Rigidbody>(collider, false);
				bool flag5 = rigidbody == null;
				if (!flag5)
				{
					bool isKinematic = rigidbody.isKinematic;
					if (!isKinematic)
					{
						bool flag6 = HelperFunctions.FindComponentUpwards<PlayerController>(collider, false) != null;
						if (!flag6)
						{
							rigidbody.AddExplosionForce(force, position, radius, upwardsModifier, ForceMode.Impulse);
						}
					}
				}
			}
		}
	}

	public static void DamageInRadius(this GameObject go, float radius, bool damagesPlayer = true, DamageType damageType = DamageType.Default, GameObject source = null)
	{
		go.DamageInRadius(go.transform.position, radius, damagesPlayer, damageType, source);
	}

	public static void DamageInRadius(this GameObject go, Vector3 position, float radius, bool damagesPlayer = true, DamageType damageType = DamageType.Default, GameObject source = null)
	{
		Collider[] array = UnityEngine.Physics.OverlapSphere(position, radius);
		DamageInteractionEvent arg = new DamageInteractionEvent(go.transform, damageType, 1, DeathType.Damage, default(Vector3), 0f, false, NPCElement.EnemyType.Unknown);
		for (int i = 0; i < array.Length; i++)
		{
			Collider collider = array[i];
			bool isTrigger = collider.isTrigger;
			if (!isTrigger)
			{
				bool flag = collider.transform == go.transform;
				if (!flag)
				{
					bool flag2 = collider.transform.IsDeepChildOf(go.transform);
					if (!flag2)
					{
						bool flag3 = source != null;
						if (flag3)
						{
							bool flag4 = collider.gameObject == source || collider.transform.IsDeepChildOf(source.transform);
							if (flag4)
							{
								continue;
							}
						}
						bool flag5 = !damagesPlayer && HelperFunctions.FindComponentUpwards<PlayerController>(collider, false) != null;
						if (!flag5)
						{
							collider.SendEvent(arg);
						}
					}
				}
			}
		}
	}

	public static bool IsAnythingBelowPoint(Vector3 position, float maximumDistance = 4f)
	{
		return UnityEngine.Physics.Raycast(position, Vector3.down, maximumDistance);
	}

	public static bool IsVisible(this Collider collider)
	{
		bool flag = HelperFunctions._mainCamera == null;
		if (flag)
		{
			HelperFunctions._mainCamera = Camera.main;
		}
		bool flag2 = HelperFunctions._mainCamera == null;
		bool result;
		if (flag2)
		{
			result = false;
		}
		else
		{
			Plane[] planes = GeometryUtility.CalculateFrustumPlanes(HelperFunctions._mainCamera);
			result = GeometryUtility.TestPlanesAABB(planes, collider.bounds);
		}
		return result;
	}

	public static void DrawGizmoWireCircle(Vector3 position, float radius)
	{
	}

	public static void DrawGizmoWireCircle(Vector3 position, float radius, Quaternion rotation)
	{
	}

	public const float VisualSimSquareDistance = 3600f;

	public const float MinLaunchSpeed = 5f;

	public const float LaunchSpeedStep = 5f;

	public const float MaxLaunchSpeed = 1000f;

	private static Camera _mainCamera;

	public enum BlinkRate
	{
		Off,
		Slow,
		Medium,
		Fast
	}
}
