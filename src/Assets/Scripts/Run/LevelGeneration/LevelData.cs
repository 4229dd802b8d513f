/*
 * Keeps one shared helper object whose SpawnRegions list is drawn as boxes in the scene view.
 * Placement code can add regions to that list to see them.
 */
using UnityEngine;
using System.Collections.Generic;
using Melbetix.SuperLucky;

namespace Melbetix.SuperLucky.LevelGeneration
{
	[ ExecuteInEditMode, AddComponentMenu("") ]
	public class SpawnRegionDebug : MonoBehaviour
	{
		static SpawnRegionDebug _instance ;

		public static SpawnRegionDebug Instance
		{
			get {
				if ( _instance == null ) {
					// Created the first time Instance is read and none exists yet. Start then sets
					// DontSave, so the helper is never written into a saved scene.
					_instance = new GameObject( "_SpawnRegionDebug" ).AddComponent<SpawnRegionDebug>() ;
				}
				return _instance ;
			}
		}

		public List<PlatformCellContainer.SpawnRegion> SpawnRegions = new List<PlatformCellContainer.SpawnRegion>();
	

		void Start()
		{
			hideFlags = HideFlags.DontSave;
		}

		private void OnDrawGizmos()
		{
			// Use quad bounds.
			foreach ( var region in SpawnRegions ) {
				// Each box is drawn in region space, centred on Center and turned by Rotation, so
				// only the size of LocalBounds is used.
				Gizmos.matrix = Matrix4x4.TRS( region.Center, region.Rotation, Vector3.one );
				Gizmos.color = new Color( 0f, 1f, 1f, 0.25f );
				Gizmos.DrawCube( Vector3.zero, region.LocalBounds.size );
				Gizmos.color = Color.white;
				Gizmos.DrawWireCube( Vector3.zero, region.LocalBounds.size );
			}
		}

	}
}
