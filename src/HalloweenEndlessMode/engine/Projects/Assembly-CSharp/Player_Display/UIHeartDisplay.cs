/*
 * Shows a row of heart icons for the player's health and hides it after a delay. Start makes this
 * component the one shared Instance. Setup builds one heart per point of maximum health once a
 * player is found, and LateUpdate retries it if no player was found yet. After the first second of
 * the level, each LateUpdate compares current health with the last seen value, extends the shared
 * static hide time when health changes, and calls RefreshHearts to play gained or lost triggers
 * and slide the hearts into place. Show and ShowPause let other code reopen the display, and while
 * paused the scale-out animation is held back.
 */
using Melbetix.SuperLucky.Gameplay.Player;
using Melbetix.Unity.Debug;
using System.Collections.Generic;
using UnityEngine;
using Melbetix.SuperLucky;
public class UIHeartDisplay : MonoBehaviour {

	public PlayerController Player { get; private set; }

	public int LastHealthValue { get; private set; }
	

	public bool Setup { get; private set; }

	[SerializeField]
	private bool _overrideExistingInstance;

	[SerializeField]
	Animator _animator;

	[SerializeField]
	bool _inheritScaleFromParent;

	[SerializeField]
	bool _resetRotationAfterSpawn;

	public bool _hiding = true;

	[SerializeField]
	private bool _rotateFaceCamera = true;

	[SerializeField]
	private float _heartSpacing = 0.25f;

	[SerializeField]
	private float _heartMoveSpeed = 1f;

	[SerializeField]
	GameObject _heartPrefab;

	[SerializeField]
	GameObject _heartBoard;

	List<UIObjectContainer> _hearts = new List<UIObjectContainer>();

	[SerializeField]
	float _durationBeforeHidingAtMaxHealth = 2f;

	int _previousHealth = -1;

	static bool _isPaused = false;

	public static UIHeartDisplay Instance { get; private set; }

	/// <summary>
	/// Keeps a player that was already found. Otherwise it uses the argument or, when that is null,
	/// the global PlayerController instance, which may itself still be null.
	/// </summary>
	private void FindPlayer(PlayerController existingPlayer = null)
	{
		if (Player == null)
		{
			if (existingPlayer == null)
			{
				existingPlayer = PlayerController.Instance;
			}
			Player = existingPlayer;
		}
	}

	void InitializeHearts()
	{
		if (_heartPrefab != null)
		{
			if (Player != null)
			{
				if (Player.Health != null)
				{
					// Creates one heart per point of MaxHealth. A prefab without a
					// UIObjectContainer is destroyed and stops the loop, so the list can end up
					// shorter than MaxHealth.
					for (int i = 0; i < Player.Health.MaxHealth; i++)
					{
						GameObject heart = GameObject.Instantiate(_heartPrefab);
						UIObjectContainer objectContainer = HelperFunctions.FindComponent<UIObjectContainer>(heart);
						if (objectContainer != null)
						{
							// Assigning transform.parent keeps the world scale, so the prefab's
							// own local scale is stored here and put back when the heart should
							// scale with this display.
							var scale = heart.transform.localScale;
							heart.transform.parent = transform;
							if (_inheritScaleFromParent)
								heart.transform.localScale = scale;
							heart.transform.localPosition = Vector3.zero;
							objectContainer.On = true;

							var heartContainer = objectContainer.GetComponentInChildren<UIHeartContainer>();
							if (heartContainer != null)
								heartContainer.InheritScaleFromParent = _inheritScaleFromParent;

							// Hearts keep their own camera-facing component only when the whole
							// row turns toward the camera; otherwise the component is removed.
							if (!_rotateFaceCamera)
							{
								var rotatesToFaceCamera = heart.GetComponentInChildren<FaceCameraPosition>();
								if (rotatesToFaceCamera != null)
									Destroy(rotatesToFaceCamera);
							}

							if (_resetRotationAfterSpawn)
							{
								heart.transform.localRotation = Quaternion.identity;
							}

							_hearts.Add(objectContainer);
						}
						else
						{
							Destroy(heart);
							break;
						}
					}
					RefreshHearts();
				}
			}
		}
		else
		{
			DebugMelbetix.LogError("No player!");
		}
	}

	/// <summary>
	/// Setup becomes true only once a player has been found, so LateUpdate keeps retrying until
	/// then.
	/// </summary>
	void InitializeEverything()
	{
		if (Setup == false)
		{
			FindPlayer();
			if (Player != null)
			{
				InitializeHearts();
				Setup = true;
			}
		}
	}

	void Start()
	{
		// Only one display stays active. With the override flag, the new display disables the old
		// one and its board; otherwise the new display disables itself and never registers.
		if (Instance != null)
		{
			if (_overrideExistingInstance)
			{
				Instance.gameObject.SetActive(false);
				if (Instance._heartBoard != null)
				{
					Instance._heartBoard.SetActive(false);
				}
			}
			else
			{
				gameObject.SetActive(false);
				return;
			}
		}
		Instance = this;
		InitializeEverything();
	}

	public static void Show(float overrideTimeToShow = -1f)
	{
		if (Instance != null)
		{
			Instance.ShowInternal(overrideTimeToShow);
			Instance.RefreshHearts();
		}
	}

	/// <summary>
	/// Sets the hide time to now, so once the pause ends the row scales out on the next refresh.
	/// While _isPaused is true, RefreshHearts does not trigger ScaleOut.
	/// </summary>
	public static void ShowPause(bool show = true)
	{
		if (Instance != null)
		{
			_isPaused = show;
			_hideTime = Time.time;

			Instance.ShowInternal(0f, show);
			Instance.RefreshHearts(show);
		}
	}

	void RefreshHearts(bool visible = true, bool instant = true)
	{
		// Turns the row toward the main camera around the vertical axis only, because the y part
		// of the direction is zeroed.
		if (_rotateFaceCamera && visible && Camera.main != null)
		{
			var dir = Camera.main.transform.position - transform.position;
			dir.y = 0;
			transform.rotation = Quaternion.LookRotation(dir);
		}
		for (int i = 0; i < _hearts.Count; i++)
		{
			UIObjectContainer objectContainer = _hearts[i];
			Animator anim = objectContainer.Animator;
			if (anim)
			{
				// Heart i counts as filled when health covers it. With 2 health and 3 hearts,
				// hearts 0 and 1 get Gained and heart 2 gets Lost.
				if (Player.Health.CurrentHealth >= i + 1)
				{
					anim.SetTrigger("Gained");
				}
				else
				{
					anim.SetTrigger("Lost");
				}
			}

			if (visible)
			{
				// Hearts sit in a row along local x, so with spacing 0.25 the third heart goes to
				// x 0.5. Instant refreshes snap there, and per-frame refreshes move by speed times
				// frame time.
				Vector3 wantedPosition = ((Vector3.right) * (_heartSpacing * i));
				if (instant)
				{
					objectContainer.transform.localPosition = wantedPosition;
				}
				else if (objectContainer.transform.localPosition != wantedPosition)
				{
					objectContainer.transform.localPosition = Vector3.MoveTowards(
						objectContainer.transform.localPosition,
						wantedPosition,
						_heartMoveSpeed * Time.deltaTime);
				}
			}
		}
		if (Time.time > _hideTime)
		{
			if (_animator != null)
			{
				if (!_isPaused)
				{
					_animator.SetBool("ScaleOut", true);
				}
			}
		}
	}

	/// <summary>
	/// Static, so the hide deadline is shared across instances. It starts in the past, so the row
	/// begins hidden.
	/// </summary>
	public static float _hideTime = -100f;
	void ShowInternal(float overrideTimeToShow = -1f, bool show = true)
	{
		if (Player == null)
		{
			FindPlayer();
		}

		if (_animator != null)
		{
			if (show)
			{
				_animator.SetTrigger("Action");
				_animator.SetBool("ScaleOut", false);
			}
		}

		// The deadline only grows: showing for 2 seconds while 5 seconds remain keeps the later
		// time. A negative override uses the default duration.
		var wantedTimeToHide = Time.time + (overrideTimeToShow >= 0f ? overrideTimeToShow : _durationBeforeHidingAtMaxHealth);
		_hideTime = Mathf.Max(wantedTimeToHide, _hideTime);
	}

	private void LateUpdate()
	{
		// Nothing runs during the first second after the level loads.
		if (Time.timeSinceLevelLoad >= 1f)
		{
			if (Setup == false)
			{
				InitializeEverything();
			}

			if (Player == null)
			{
				FindPlayer();
			}

			if (Player != null)
			{
				bool visible = true;
				if (_hiding)
				{
					if (Time.time > _hideTime)
					{
						visible = false;
					}
				}
				// LastHealthValue starts at 0, so the first check after the delay shows the hearts
				// whenever health is not 0.
				if (Player.Health.CurrentHealth != LastHealthValue)
				{
					LastHealthValue = Player.Health.CurrentHealth;
					ShowInternal(-1f, true);
					UIPlayerHover.Instance.ShowLife();
				}
				RefreshHearts(visible, false);
			}
		}
	}
}
