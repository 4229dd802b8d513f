/*
 * Builds an outer shell of snap-together pieces around a generated level once its platforms exist.
 * The socket for the shell set is resolved when sockets are selected. After platforms finish,
 * generation is deferred one frame, and then every collider under the placed platforms is gathered
 * into padded bounds. That area is rasterized into a PixelMap at one pixel per world unit using
 * downward raycasts. The map is grown with a camera gap toward negative z and with rings of shell
 * margin. Shell pieces are then chained around the filled area, rotating each piece until it
 * clears the map, and an optional debug quad displays the map.
 */
using Melbetix.Unity;
using Melbetix.Unity.Debug;
using System;
using System.Collections;
using System.Diagnostics;
using UnityEngine;
using UnityEngine.Rendering;

namespace Melbetix.SuperLucky.LevelGeneration
{
	using Physics = UnityEngine.Physics;
	public class ShellGenerator : LevelGenerationOperation
	{
		[SerializeField, Tooltip("Material to use on debug mesh.")]
		Material _debugMaterial;

		[SerializeField]
		LevelGenerator.SocketMeta _shellSocket;
		/// <summary>
		/// Filled from the shell socket in OnSocketsSelected and used for every shell piece.
		/// </summary>
		ObjectSet _shellSet;

		[SerializeField,Tooltip("How far behind the level geometry to allow for a camera gap.")]
		int _cameraEdgeSize = 15;
		[SerializeField, Tooltip("How far around the level geometry + camera shadow to place the shell.")]
		int _shellEdgeSize = 30;
		/// <summary>
		/// The green channel marks geometry hits, red marks camera gap, and blue 255-k marks the
		/// k-th margin ring. Alpha above zero means occupied.
		/// </summary>
		PixelMap _map;
		[SerializeField, Tooltip("Whether or not to create a mesh above the level to show the calculated level geometry/camera shadow/shell gap")]
		bool _generateDebugMesh = true;
		Mesh _mapDebugMesh;
		[SerializeField,Tooltip("Texture property on debug material for the map.")]
		string _debugTextureProperty = "_MainTex";
		/// <summary>
		/// World position of map pixel (0,0). It is only valid after GenerateShell sets it.
		/// </summary>
		Vector3 _origin;
		[SerializeField, Tooltip("Increment for rotating shell pieces when their start-end line intersects the map. Should be counter-clockwise (negative).")]
		float _shellRotationIncrement = -15f;
		[SerializeField,Tooltip("How far behind a shell piece to trace in the direction of its end point for determining intersection.")]
		float _shellTraceDistance = 30f;
		[SerializeField, Tooltip("Maximum number of ShellRotationIncrement steps.")]
		int _maxRotationIncrements = 10;
		[SerializeField, Tooltip("Offset out from map for the starting shell geometry.")]
		float _shellStartOffset = 10f;
		[SerializeField]
		int _maximumShellPieces = 50;

		/// <summary>
		/// Resolves the shell socket through the generator, which may record the selection. On
		/// failure _shellSet keeps its previous value.
		/// </summary>
		public override void OnSocketsSelected(LevelGenerator generator)
		{
			var socket = generator.GetSocketForMeta(_shellSocket);
			if (socket != null)
			{
				_shellSet = generator.GetOrCreateSet(socket.Platforms);
			}
			else
			{
				DebugMelbetix.LogError("NO SHELL SOCKET SELECTED.");
			}
		}

		public override void OnPlatformsFinished(LevelGenerator generator)
		{
			// The coroutine body runs next frame, after the generator's DoClutterPlacement call
			// that follows this notification.
			StartCoroutine(GenerateShellRoutine(generator));
		}

		IEnumerator GenerateShellRoutine(LevelGenerator generator)
		{
			yield return null;

			GenerateShell(generator);
		}

		/// <summary>
		/// Steps one world unit at a time, since distance*(i/distance) equals i, and stops at the
		/// first occupied pixel. For example, distance 30 samples offsets 0 through 29, so the far
		/// end itself is never tested.
		/// </summary>
		bool MapRaycast(Vector3 rayOrigin, Vector3 rayDirection, float distance, out Vector3 position)
		{
			for (int i=0; i < distance;++i)
			{
				Vector3 traceVector = rayOrigin + rayDirection * distance * (i / distance);
				int mapX = Mathf.RoundToInt(traceVector.x - _origin.x);
				int mapZ = Mathf.RoundToInt(traceVector.z - _origin.z);
				if (_map.GetPixel(mapX, mapZ).a > 0)
				{
					position = traceVector;
					return true;
				}
			}
			position = rayOrigin;
			return false;
		}


		void TryExpand(int x, int y, Color32 newColor)
		{
			if (_map.GetPixel(x, y).a == 0)
			{
				_map.SetPixel(x, y, newColor);
			}
		}

		/// <summary>
		/// Snaps the piece's start to the anchor and turns it in steps from desiredRotation until
		/// neither test line crosses occupied map. With the defaults it tries 0 to -135 degrees. On
		/// false, the piece keeps its last tried pose.
		/// </summary>
		bool PlaceShell(Vector3 anchorPosition, SnapCouple newCouple, Quaternion desiredRotation)
		{
			float distance = Vector3.Distance(newCouple.StartPosition, newCouple.EndPosition);

			for (int i=0; i < _maxRotationIncrements; ++i)
			{
				Quaternion iterRotation = desiredRotation * Quaternion.AngleAxis(_shellRotationIncrement * i, Vector3.up);
				var traceForward = iterRotation * Vector3.forward;
				newCouple.SnapStart(anchorPosition, iterRotation);
				Vector3 hitPos;
				// The first test runs from a point behind the end up to the end. The second tests
				// the straight span from start to end.
				if (MapRaycast(newCouple.EndPosition - traceForward * _shellTraceDistance, traceForward, _shellTraceDistance, out hitPos))
					continue;

				if (MapRaycast(newCouple.StartPosition, (newCouple.EndPosition - newCouple.StartPosition).normalized, distance, out hitPos))
					continue;
				
				return true;

			}

			return false;
		}

		void GenerateShellRing()
		{
			var prefab = _shellSet.GetPrefab();
			var testCouple = prefab.GetComponent<SnapCouple>();
			if (testCouple == null || !testCouple.IsValid)
			{
				DebugMelbetix.LogError("First shell piece doesn't have a valid SnapCouple component!");
				return;
			}

			bool foundedge = false;
			Vector3 startPosition = Vector3.zero;
			Vector3 startDirection = Vector3.zero;
			// centerDistance is half the map diagonal. A 200 by 100 map gives about 111.8, which
			// is far enough to cross the whole map from any edge point.
			Vector3 mapCenter = _origin + new Vector3(_map.Width * 0.5f, 0, _map.Height * 0.5f);
			float centerDistance = Mathf.Sqrt(_map.Width * _map.Width + _map.Height * _map.Height) * 0.5f;
			for (int i = 0; i < 10; ++i)
			{
				float radFactor = UnityEngine.Random.value * Mathf.PI * 2;
				startDirection = new Vector3(Mathf.Cos(radFactor), 0, Mathf.Sin(radFactor));

				Vector3 traceStart = new Vector3();
				// Projects a random direction onto the map border. The dominant axis picks the
				// edge, and the other component slides along it. For example, direction (1,0)
				// gives the middle of the right edge.
				if (Mathf.Abs(startDirection.x) > Mathf.Abs(startDirection.z))
				{
					traceStart.x = startDirection.x > 0 ? _map.Width : 0;
					traceStart.z = (0.5f + startDirection.z * 0.5f) * _map.Height;
				}
				else
				{
					traceStart.x = (0.5f + startDirection.x * 0.5f) * _map.Width;
					traceStart.z = startDirection.z > 0 ? _map.Height : 0;
				}

				traceStart += _origin;
				// Reversed so the march runs inward and finds the outermost occupied pixel.
				startDirection = -startDirection;

				if (MapRaycast(traceStart, startDirection, centerDistance, out startPosition))
				{
					startPosition.y = transform.position.y;
					foundedge = true;
					break;
				}
			}

			if (!foundedge)
			{
				DebugMelbetix.LogError("Could not find starting point for shell!");
				return;
			}

			var instance = GameObject.Instantiate(prefab);
			var startShell = instance.GetComponent<SnapCouple>();
			// Starts shellStartOffset outward from the edge hit. Whether this first placement
			// succeeded is not checked.
			PlaceShell(startPosition - startDirection * _shellStartOffset, startShell, Quaternion.LookRotation(startDirection));

			var curShell = startShell;

			bool detectAngle = false;
			// The loop ends after _maximumShellPieces attempts or one piece after closure is
			// detected. Skipped prefabs still use up an attempt.
			for (int i=0; i < _maximumShellPieces; ++i)
			{
				var nextPrefab = _shellSet.GetPrefab();
				if (nextPrefab == null)
				{
					DebugMelbetix.LogErrorFormat("NULL prefab in set {0}", _shellSet.name);
					continue;
				}

				var nextCouple = nextPrefab.GetComponent<SnapCouple>();
				if (nextCouple == null || !nextCouple.IsValid)
				{
					DebugMelbetix.LogErrorFormat("Shell piece {0} does not have a valid SnapCouple!", nextPrefab.name);
					continue;
				}

				var nextInstance = GameObject.Instantiate(nextPrefab);
				var nextShell = nextInstance.GetComponent<SnapCouple>();

				// Snapping to the previous end first gives a centre from which to aim toward the
				// map centre.
				nextShell.SnapStart(curShell.EndPosition, curShell.EndAnchor.rotation);
				//Set shell rotation as towards center of level.
				Vector3 lookDir = mapCenter - nextShell.CenterPosition;
				lookDir.y = 0;

				Vector3 traceStart = curShell.EndAnchor.position;
				if (PlaceShell(traceStart, nextShell, Quaternion.LookRotation(lookDir)))
				{
					curShell = nextShell;
				}
				else
				{
					DebugMelbetix.LogErrorFormat("Failed to place shell piece {0}", nextPrefab.name);
					// A failed piece is removed and curShell stays, so the next attempt snaps to
					// the same end.
					GameObject.Destroy(nextInstance);
				}
				if (detectAngle)
					break;

				//the detectangle variable lets us place one extra so that we get an accurate detection of if the top is straight-angled.
				if (nextShell.StartAnchor != startShell.EndAnchor && Vector3.Dot(nextShell.StartAnchor.forward, startShell.StartAnchor.forward) > 0.75f)
				{
					if (Mathf.Abs(Vector3.Dot(startShell.StartAnchor.forward, (nextShell.CenterPosition - startShell.CenterPosition).normalized)) > 0.75f)
					{
						detectAngle = true;
					}
				}
			}
		}

		/// <summary>
		/// The order matters: bounds, then raster, then camera gap, then margin rings, then debug
		/// quad, then _origin, then ring placement. MapRaycast reads _origin, so it must be set
		/// before GenerateShellRing.
		/// </summary>
		void GenerateShell(LevelGenerator generator)
		{
			ObjectSet.Prepare(ref _shellSet);

			System.Diagnostics.Stopwatch sw = new System.Diagnostics.Stopwatch();
			sw.Start();
			bool foundBounds = false;
			Bounds totalBounds = new Bounds();
			foreach (GameObject spawnObj in generator.PlacedPlatforms)
			{
				if (spawnObj == null)
					continue;
				Collider[] colliders = spawnObj.GetComponentsInChildren<Collider>();
				foreach (var collider in colliders)
				{
					// The first collider seeds the bounds. A default Bounds would otherwise pull
					// the world origin into the total.
					if (foundBounds)
					{
						totalBounds.Encapsulate(collider.bounds);
					}
					else
					{
						foundBounds = true;
						totalBounds = collider.bounds;
					}
				}
			}

			// Pads only x and z by the camera gap plus the shell margin. With the defaults that is
			// 45 units on each side.
			Vector3 padVector = new Vector3(1, 0, 1) * (_cameraEdgeSize + _shellEdgeSize);
			totalBounds.min -= padVector;
			totalBounds.max += padVector;

			int width = Mathf.RoundToInt(totalBounds.max.x - totalBounds.min.x);
			int height = Mathf.RoundToInt(totalBounds.max.z - totalBounds.min.z);
			// Regenerating releases the previous map first.
			if (_map != null)
			{
				_map.Dispose();
			}
			_map = new PixelMap(width, height);

			var swRay = new System.Diagnostics.Stopwatch();
			swRay.Start();
			for (int x=0; x < _map.Width;++x)
			{
				for (int z=0; z < _map.Height;++z)
				{
					RaycastHit hitInfo;
					Vector3 origin = new Vector3(totalBounds.min.x + x, totalBounds.max.y, totalBounds.min.z + z);
					// Any collider hit below the top of the bounds counts as level geometry.
					if (Physics.Raycast(origin, Vector3.down, out hitInfo))
					{
						Vector3 pt = hitInfo.point;
						_map.SetPixel(x, z, new Color32(0, 255, 0, 255));
					}
					else
					{
						_map.SetPixel(x, z, new Color32());
					}
				}
			}
			swRay.Stop();

			for (int x=0; x < _map.Width; ++x)
			{
				for (int z=0; z < _map.Height; ++z)
				{
					Color32 pixelColor = _map.GetPixel(x, z);
					if (pixelColor.a > 0)
					{
						// Marks up to _cameraEdgeSize empty cells toward negative z. It stops at
						// the next occupied cell or when SetPixel returns false.
						for (int i = 1;i <= _cameraEdgeSize; ++i)
						{
							if (_map.GetPixel(x,z-i).a > 0)
							{
								break;
							}
							if (!_map.SetPixel(x, z - i, new Color32(255, pixelColor.g, 0, pixelColor.a)))
							{
								break;
							}
						}
					}
				}
			}

			// Each pass grows one ring. Pass 0 expands from geometry and gap cells, whose blue is
			// zero, into blue 254. Pass e expands from blue 255-e. Cells written during a pass
			// never match that pass's source value, so the defaults give 31 rings.
			for (int e = 0;e <= _shellEdgeSize; ++e)
			{
				for (int x = 0; x < _map.Width; ++x)
				{
					for (int z = 0; z < _map.Height; ++z)
					{
						Color32 pixelColor = _map.GetPixel(x, z);
						if (pixelColor.a == 0)
						{
							continue;
						}
						if (e == 0 && pixelColor.b != 0)
							continue;
						if (e > 0 && pixelColor.b != (255 - e))
							continue;

						// TryExpand only fills empty cells, so rings never overwrite geometry, gap
						// or inner rings.
						Color32 nextColor = new Color32(0, 0, (byte) (255 - e - 1), pixelColor.a);
						TryExpand(x + 1, z, nextColor);
						TryExpand(x - 1, z, nextColor);
						TryExpand(x, z + 1, nextColor);
						TryExpand(x, z - 1, nextColor);
					}
				}
			}

			// Pushes the pixel edits to the texture used by the debug material.
			_map.Apply();

			sw.Stop();

			if (_generateDebugMesh)
			{
				_mapDebugMesh = new Mesh();
				
				// The quad sits at the top of the bounds, and its UV corners map the whole texture
				// onto the padded area.
				var vertices = new Vector3[4];
				vertices[0] = new Vector3(totalBounds.min.x, totalBounds.max.y, totalBounds.min.z);
				vertices[1] = new Vector3(totalBounds.min.x, totalBounds.max.y, totalBounds.max.z);
				vertices[2] = new Vector3(totalBounds.max.x, totalBounds.max.y, totalBounds.max.z);
				vertices[3] = new Vector3(totalBounds.max.x, totalBounds.max.y, totalBounds.min.z);
				
				var normals = new Vector3[4];
				for (int i = 0; i < normals.Length; i++) normals[i] = Vector3.up;

				var uv = new Vector2[4];
				uv[0] = new Vector2(0, 0);
				uv[1] = new Vector2(0, 1);
				uv[2] = new Vector2(1, 1);
				uv[3] = new Vector2(1, 0);

				_mapDebugMesh.vertices = vertices;
				_mapDebugMesh.normals = normals;
				_mapDebugMesh.uv = uv;
				_mapDebugMesh.SetIndices(new int[] { 0, 1, 2, 2, 3, 0 }, MeshTopology.Triangles, 0);

				GameObject debugObject = new GameObject("_MapQuad");
				// Copies the material so the map texture is not written onto the shared asset.
				Material newMat = new Material(_debugMaterial);
				newMat.SetTexture(_debugTextureProperty, _map.Texture);

				var mf = debugObject.EnsureComponent<MeshFilter>();
				mf.sharedMesh = _mapDebugMesh;
				var meshRenderer = debugObject.EnsureComponent<MeshRenderer>();
				meshRenderer.sharedMaterial = newMat;
				meshRenderer.shadowCastingMode = ShadowCastingMode.Off;
			}

			_origin = totalBounds.min;

			int totalPixels = _map.Width * _map.Height;

			System.Diagnostics.Stopwatch swShell = new Stopwatch();
			swShell.Start();
			GenerateShellRing();
			swShell.Stop();
		}

		/// <summary>
		/// Releases the map and debug mesh created at runtime.
		/// </summary>
		void OnDestroy()
		{
			if (_map != null)
			{
				_map.Dispose();
			}
			if (_mapDebugMesh != null)
			{
				DestroyImmediate(_mapDebugMesh);
			}
		}

		/// <summary>
		/// Outlines the map footprint at _origin height.
		/// </summary>
		void OnDrawGizmos()
		{
			if (_map != null)
			{
				Gizmos.DrawWireCube(_origin + new Vector3(_map.Width * 0.5f, 0, _map.Height * 0.5f), new Vector3(_map.Width, 0, _map.Height));
			}
		}
	}
}
