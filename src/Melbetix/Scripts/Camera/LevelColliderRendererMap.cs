/*
 * Keeps a table, for each loaded scene, that maps every collider in the scene to the renderers
 * treated as its visuals. BuildColliderRendererMap fills a scene's table once and
 * RemoveSceneFromMap drops it. GetAssociatedRenderersForCollider searches all stored scenes, so a
 * scene must be built before its colliders can resolve.
 */
using Melbetix.SuperLucky;
using ProBuilder2.Common;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.SceneManagement;

namespace Melbetix.SuperLucky.Camera
{
	using Scene = UnityEngine.SceneManagement.Scene;
	public class LevelColliderRendererMap
	{
		/// <summary>
		/// The outer key is the scene, so removing a scene discards all of its collider entries at
		/// once.
		/// </summary>
		private Dictionary<Scene, Dictionary<Collider, Renderer[]>> _colliderRendererMap =
			new Dictionary<Scene, Dictionary<Collider, Renderer[]>>();

		/// <summary>
		/// Combines, via Concat, the renderers on the collider's own object, its parents and its
		/// children. It also adds everything under a child named "Visuals" of the collider's
		/// parent, or of the grandparent when the parent has none.
		/// </summary>
		private Renderer[] GetAllRelevantRenderersFromCollider(Collider col)
		{
			Renderer[] thisOnly = col.GetComponents<Renderer>();
			Renderer[] children = col.GetComponentsInChildren<Renderer>();
			Renderer[] parents = col.GetComponentsInParent<Renderer>();
			Renderer[] thisAndVisualsOnly = null;

			Transform parent = col.transform.parent;
			Transform parentsParent = null;

			if (parent != null)
				parentsParent = parent.parent;

			Transform visuals = null;
			if (col.transform.parent != null)
				visuals = HelperFunctions.FindChildObject(parent, "Visuals");

			// The grandparent is searched only when the parent yielded no Visuals child.
			if (visuals == null && parentsParent != null)
				visuals = HelperFunctions.FindChildObject(col.transform.parent.parent, "Visuals");

			if (visuals != null)
				thisAndVisualsOnly = visuals.GetComponentsInChildren<Renderer>();

			Renderer[] combined = thisOnly.Concat(parents).Concat(children);

			// When neither level has a Visuals child, the result holds only the collider's own,
			// parent and child renderers.
			if (thisAndVisualsOnly != null)
				combined = combined.Concat(thisAndVisualsOnly);

			return combined;
		}

		public void RemoveSceneFromMap(Scene scene)
		{
			_colliderRendererMap.Remove(scene);
		}

		public void BuildColliderRendererMap(Scene scene)
		{
			// A scene is scanned only once, so call RemoveSceneFromMap first to rebuild it.
			if (_colliderRendererMap.ContainsKey(scene))
				return;

			_colliderRendererMap.Add(scene, new Dictionary<Collider, Renderer[]>());

			var rootObjs = scene.GetRootGameObjects();

			Collider[] colliders = new Collider[0];
			for (int i = 0; i < rootObjs.Length; i++)
			{
				// Passing true includes colliders on inactive objects. Root hierarchies don't
				// overlap, so each collider is found once and the Add below never meets a
				// duplicate key.
				colliders = colliders.Concat(rootObjs[i].GetComponentsInChildren<Collider>(true));
			}

			for (int i = 0; i < colliders.Length; i++)
			{
				_colliderRendererMap[scene].Add(colliders[i], GetAllRelevantRenderersFromCollider(colliders[i]));
			}
		}

		public Renderer[] GetAssociatedRenderersForCollider(Collider col)
		{
			// Returns the array from the first scene that holds the collider, or null when no
			// built scene contains it.
			foreach (var sceneMap in _colliderRendererMap)
			{
				if (sceneMap.Value.ContainsKey(col))
					return sceneMap.Value[col];
			}
			return null;
		}
	}
}
