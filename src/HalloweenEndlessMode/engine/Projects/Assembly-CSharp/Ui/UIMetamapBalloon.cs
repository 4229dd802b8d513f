/*
 * Moves a balloon between the nodes of a path spline loaded by name and lets the player load the
 * level named for the current node. Start reads the nodes, shows the first name and places a
 * level-info prefab below each node that has a name. Update steps to the next or previous node,
 * wrapping at either end, and tweens there. The label stays hidden until the tween's completion
 * callback clears _moving. While _loadingLevel is set during the fade, Update ignores all input.
 */
using Melbetix.SuperLucky.Camera;
using Melbetix.SuperLucky.Input;
using Melbetix.Unity.Audio;
using System.Collections;
using System.Collections.Generic;
using UnityEngine;

public class UIMetamapBalloon : MonoBehaviour
{
	public ShadowText Text;
	public string[] MapNames;
	public GameObject LevelInfoPrefab;

	public string MoveSound = "CollectPurpleCoin";
	public string SelectSound = "CollectObjective";

	public string PathFilename = "Metamap_LevelPath";

	public float Speed = 3f;

	public float LevelInfoUIOffset = -8f;

	List<Vector3> _nodes;

	int _currentIndex;

	bool _moving;

	bool _loadingLevel;

	void CreateLevelInfo(Vector3 position, string levelName) {
		var levelInfoObj = Instantiate(LevelInfoPrefab, position, Quaternion.identity);
		UILevelInfo levelInfo = levelInfoObj.GetComponent<UILevelInfo>();
		levelInfo.LevelName = levelName;
	}

	void Start()
	{
		var spline = new GoSpline(PathFilename, false);
		_nodes = spline.nodes;
		if (_nodes.Count > 0)
		{
			_currentIndex = 0;
			UpdateTextMesh();

			// Only nodes with a matching name get a marker: with 5 nodes and 3 names, only nodes 0
			// to 2 get one.
			for(int i = 0; i < Mathf.Min(_nodes.Count, MapNames.Length); i++)
			{
				var position = _nodes[i] + (Vector3.up * LevelInfoUIOffset);
				CreateLevelInfo(position, MapNames[i]);
			}
		}
		StartCoroutine(WaitUntilWeHaveCamera());
	}

	IEnumerator WaitUntilWeHaveCamera()
	{
		while (Camera.main == null)
		{
			yield return null;
		}
		// Once a main camera exists, its FaceTarget, if it has one, is pointed at the balloon.
		FaceTarget ft = HelperFunctions.FindComponent<FaceTarget>(Camera.main);
		if (ft != null)
		{
			ft.Target = transform;
		}
	}

	void UpdateTextMesh()
	{
		Text.gameObject.SetActive(true);
		// The modulo lets names repeat when there are more nodes than names: with 3 names, node 4
		// shows MapNames[1].
		var index = _currentIndex % MapNames.Length;
		Text.SetText(MapNames[index]);
	}

	IEnumerator DoLevelLoad()
	{
		_loadingLevel = true;
		MelbetixAudio.PostEventAttached(SelectSound, transform);
		CameraMotor.Instance.FadeOut(1f, 0f);
		// The wait is slightly longer than the 1-second fade, so the screen is dark before the
		// level loads.
		yield return new WaitForSeconds(1.1f);
		_loadingLevel = false;
		var index = _currentIndex % MapNames.Length;
		yield return Game.LoadLevelAsync(MapNames[index]);
	}

	void Update()
	{
		if(_loadingLevel)
		{
			return;
		}
		// This check comes before the _moving check, so a level load can start while the balloon
		// is still moving.
		if(GlobalInputManager.Action1.WasReleased)
		{
			StartCoroutine(DoLevelLoad());
		}
		if (_moving)
		{
			return;
		}

		var oldPosition = Vector3.zero;
		var newPosition = Vector3.zero;
		var moveAccepted = false;

		if (GlobalInputManager.Action2.WasReleased || GlobalInputManager.LeftStick.X > 0.2f)
		{
			oldPosition = _nodes[_currentIndex];
			_currentIndex++;
			// The index wraps forward: with 4 nodes, index 3 goes to 0.
			_currentIndex = _currentIndex % _nodes.Count;
			newPosition = _nodes[_currentIndex];
			moveAccepted = true;
		}
		else if(GlobalInputManager.Action3.WasReleased || GlobalInputManager.LeftStick.X < -0.2f)
		{
			oldPosition = _nodes[_currentIndex];
			if (_currentIndex > 0)
			{
				_currentIndex--;
			}
			else
			{
				_currentIndex = _nodes.Count - 1;
			}
			newPosition = _nodes[_currentIndex];
			moveAccepted = true;
		}

		if (moveAccepted)
		{
			MelbetixAudio.PostEventAttached(MoveSound, transform);
			var d = (newPosition - oldPosition).magnitude;
			// The tween keeps a constant speed: a 6-unit hop at Speed 3 lasts 2 seconds.
			var time = d / Speed;
			var nodes = new Vector3[] {
				oldPosition,
				newPosition
			};
			GoSpline spline = new GoSpline(nodes, false);
			_moving = true;
			Text.gameObject.SetActive(false);

			Go.to(transform, time, new GoTweenConfig()
				.positionPath(spline)
				.onComplete(
					(s) =>
					{
						_moving = false;
						UpdateTextMesh();
					}));
		}
	}
}
