using System.Collections;
using System.Linq;
using UnityEngine;
using Melbetix.Unity.Extensions;
using Melbetix.SuperLucky.Gameplay.Player;
using Melbetix.SuperLucky.Camera;
using Melbetix.SuperLucky.Input;
using Melbetix.SuperLucky.Global;

// If no world is selected, use the left stick to pick a world and Action1 to confirm.
// Because so many things housed inside the SuperCharacters directory are namespaced (for some reason), I've placed all namespace
// declarations here to make it easier to use these classes.

/// <summary>
/// A controller that enables and disables the correct world halos according to user-input and specifies the level to load when the user selects a new world.
/// </summary>

public class WorldSelectBalloonController : MonoBehaviour
{
    [SerializeField]
    private BalloonMoveType _moveType;

	[SerializeField]
	private SelectableDiorama _currentWorld;

	public Transform FixedCameraLocation;

	private bool _inTransit;
	private Vector2 _rawInput;
	private float _balloonSpeedLerp = 20f;
	private float _balloonSpeedFree = 10f;
	private float _inputTargetDotThreshold = 0.4f;
	private bool _hasSelectedWorld;
	private bool _enteringWorld;
	private SelectableDiorama _selectedWorld;
	private float _baseY;
	private Vector3 _targetCameraScale;
	private bool _cameraInitialized;

	/// <summary>
	/// The scale to apply to the camera when in VR mode. The camera does not otherwise work due to the large size of the diorama.
	/// </summary>
	[SerializeField] private float _ipdScale = 36f;



	#region Init

	public enum BalloonMoveType { LerpMove, FreeMove };

	/// <summary>
	/// Wait for the player and attach it to this balloon.
	/// </summary>
	private IEnumerator Start()
	{
		Game.EnsureSetup();

		// This needs to be in Start() to ensure that all of the scene init functions haven't executed yet (FirstPersonController.Start and StormboundCharacterController.Init)
		// These functions return nullrefs if ran too early (like in Awake)

		// Set childed so that the character won't slide around and can stay in place on top of the balloon platform
		while (PlayerController.Instance == null)
			yield return null;
		
		// Parenting carries the player along with the balloon as it flies and bobs.
		PlayerController.Instance.transform.parent = transform;

		// Activate positional locking and control override (no inputs)
		PlayerController.Instance.AddControlOverride(this);
		PlayerController.Instance.AddPositionLock(this);

		// Disable player movement
		PlayerController.Instance.MovementEnabled = false;

		_baseY = transform.position.y;
	}


	/// <summary>
	/// Zone everything to follow a fixed camera, unique to the book in HubBook
	/// </summary>
	void InitializeCamera()
	{
		CameraMotor.RemoveAllZones();

		CameraMotor.AddZone(FixedCameraLocation.GetComponent<CameraZone>());

		// The camera motor is scaled to 36 on every axis, matching the default _ipdScale.
		// LateUpdate reapplies it every frame.
		_targetCameraScale = new Vector3(36f, 36f, 36f);

		_cameraInitialized = true;

		if (!GameConfiguration.InVrCameraMode()) return;

		CameraManager.Instance.GetVrCamera().VrCameraActiveSettings.ZGainEnabled = false;
		CameraManager.Instance.GetVrCamera().VrCameraActiveSettings.IPDScale = _ipdScale;
	}

	#endregion




	#region Update

	private void LateUpdate()
	{
		// This runs on the first LateUpdate, so it does not wait for Start to find the player.
		if (!_cameraInitialized)
			InitializeCamera();

		// Camera motor scale must be changed in late update to take effect and worke
		CameraMotor.Instance.transform.localScale = _targetCameraScale;

		if(_moveType == BalloonMoveType.FreeMove)	
			transform.position = new Vector3(transform.position.x, _baseY + GetComponent<PlatformSineBobbing>().GetYOffset().y, transform.position.z);

		EvaluateInput();
	}

	/// <summary>
	/// Get useful input values from the input manager class.
	/// </summary>
	private void EvaluateInput()
	{
		// Normalizing makes any stick deflection count as full strength, so free move always
		// travels at 10 units per second.
		_rawInput = GlobalInputManager.LeftStick.Value.normalized;

		// In free move mode, do a 0g style object movement rather than using event-driven controller types.
		if (_moveType == BalloonMoveType.FreeMove)
		{
			EvaluateFreeMove();
		}


		if (_moveType == BalloonMoveType.LerpMove)
		{
			EvaluateLerpMove();
		}


	}

	private void EvaluateFreeMove()
	{
		// Stick Y drives world Z, so the balloon moves on the horizontal plane.
		Vector3 dirTargetEuler = new Vector3(_rawInput.x * _balloonSpeedFree, 0f, _rawInput.y * _balloonSpeedFree);
		transform.position = transform.position + dirTargetEuler * Time.deltaTime;

		// If the Action1 button is pressed while standing on a selectable world, select it and load that world
		if(GlobalInputManager.Action1.IsPressed && _currentWorld != null)
		{
			EnterWorld();
		}
	}

	private void OnTriggerEnter(Collider other)
	{
		if (_moveType == BalloonMoveType.FreeMove)
		{
			// Any trigger replaces _currentWorld. A collider without SelectableDiorama leaves it
			// null, which stops Action1 from entering a world.
			_currentWorld = other.GetComponent<SelectableDiorama>();
			if (_currentWorld != null)
				_currentWorld.Halo.SetActive(true);
		}
	}

	private void OnTriggerExit(Collider other)
	{
		if(_moveType == BalloonMoveType.FreeMove)
		{
			if (_currentWorld != null)
				_currentWorld.Halo.SetActive(false);
			
			// Don't set this when we're in lerp mode since we use this variable after exiting the trigger
			_currentWorld = null;
		}
	}


	/// <summary>
	/// First, detect if the user presses the select button (Action1 button) on the overworld as a world highlighted.
	/// After that, wait for arrival at the destination and load the world configured in the World Select.
	/// </summary>
	private void EvaluateLerpMove()
	{
		// Determine if a level has been selected yet
		// If not, select a level with the pointer and left stick. When the user has settled on a level, prevent further changes.

		if (!_hasSelectedWorld)
		{
			if (GlobalInputManager.Action1.IsPressed)
			{
				// Nothing resets this flag, so once Action1 is pressed the choice is final and
				// stick input is ignored.
				_hasSelectedWorld = true;
			}
		}

		// If we haven't selected a world yet, ask for input for another world. If the input is going towards a selectable neighbor, fly there.
		if (!_hasSelectedWorld)
		{
			// Recieve input from the user - make the balloon fly where they input it.
			Vector3 dir = new Vector3(_rawInput.x, _rawInput.y, 0f);

			// _inTransit blocks a new selection until FlyToWorld finishes, so only one flight runs
			// at a time.
			if (!_inTransit && dir.ExceedsNominalMagnitude())
			{
				SelectNeighbor();
			}
		}
		else
		{
			// After a world is selected, wait until the balloon moves to the world, then initiate world load
			if (!_enteringWorld)
			{
				// The flag is set before starting the coroutine because LateUpdate keeps calling
				// this every frame; without it a new EnterWorldOnArrival would start on each
				// frame.
				_enteringWorld = true;
				StartCoroutine(EnterWorldOnArrival());
			}
		}
	}

	private IEnumerator EnterWorldOnArrival()
	{
		while (_inTransit)
		{
			yield return null;
		}

		EnterWorld();
	}

	#endregion

	#region Fly State

	/// <summary>
	/// This undoes the zone, scale and VR settings applied by InitializeCamera, so the next scene
	/// starts from the defaults.
	/// </summary>
	private void OnDestroy()
	{
		CameraMotor.Instance.ClearZoneList();
		CameraMotor.Instance.transform.localScale = Vector3.one;

		if (!GameConfiguration.InVrCameraMode())
			return;

		CameraManager.Instance.GetVrCamera().VrCameraActiveSettings.IPDScale = 1f;
		CameraManager.Instance.GetVrCamera().VrCameraActiveSettings.ZGainEnabled = true;
	}


	/// <summary>
	/// In lerp mode this is called after arriving at the selected world. In free movement mode it is called when we press Action1 while standing on a selectable world.
	/// </summary>
	private void EnterWorld()
	{
		// Load in the next world by name
		GameHook.Instance.LoadScene(_currentWorld.SceneNameToLoad, GameHook.LoadType.HubTransition);
	}

	/// <summary>
	/// Take input from the user and try to follow it, to the highest dot product of relative position to left-stick input.
	/// </summary>
	private void SelectNeighbor()
	{
		SelectableDiorama bestNeighbor = null;
		// Starting at 0 and also requiring the 0.4 threshold means a neighbor must lie within
		// about 66 degrees of the stick direction. Because the comparison is strict, an exact tie
		// keeps the earlier neighbor in the list.
		float highestDot = 0;

		// Very basic algo to figure out which direction the user wants to go
		for (int i = 0; i < _currentWorld.Neighbors.Count; i++)
		{
			SelectableDiorama neighbor = _currentWorld.Neighbors[i];
			Vector3 screenPos 		  = Camera.main.WorldToScreenPoint(neighbor.transform.position);
			// Directions are compared in screen space so that the stick matches what the player
			// sees, whatever the camera angle.
			Vector3 currentScreenpos  = Camera.main.WorldToScreenPoint(_currentWorld.transform.position);

			// compute 2d screen direction
			Vector2 dirFromCurrent = (screenPos - currentScreenpos).normalized;

			// How aligned with our input direction is this world? (used to help the user gravitate in the correct direction)
			float dot = Vector2.Dot(dirFromCurrent, _rawInput);

			// Also use a threshold to make sure the stick is really being pushed towards the world
			float threshold = _inputTargetDotThreshold;

			// Select the world as the neighbor if our dot is better AND exceeds the threshold
			if(dot > highestDot && dot > threshold)
			{
				bestNeighbor = neighbor;
				highestDot = dot;
			}
		}

		// If a world neighbor is found...
		if (bestNeighbor != null)
		{
			// Switch to the following neighbor's halo
			_currentWorld.Halo.SetActive(false);
			bestNeighbor.Halo.SetActive(true);

			// _currentWorld must be switched before FlyToWorld starts, because the coroutine reads
			// the waypoint from it.
			_currentWorld = bestNeighbor;
			StartCoroutine(FlyToWorld());
		}
	}

	/// <summary>
	/// Function that moves the balloon character to a new world.
	/// </summary>
	public IEnumerator FlyToWorld()
	{
		_inTransit = true;
		Vector3 direction = (_currentWorld.BalloonWaypoint.position - transform.position).normalized;
		// With _balloonSpeedLerp at 20 the loop stops once the squared distance is 10 or less,
		// about 3.16 units from the waypoint. The direction is fixed when the flight starts, so
		// the balloon stops near the waypoint rather than on it.
		while ((transform.position - _currentWorld.BalloonWaypoint.position).sqrMagnitude > _balloonSpeedLerp * .5f)
		{
			transform.position += direction * _balloonSpeedLerp * Time.deltaTime;
			yield return null;
		}
		_inTransit = false;
	}

	#endregion
}
