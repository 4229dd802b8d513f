/*
 * Shows one level's entry in a level-select grid: its lock, collected lucky letters, shamrock
 * sockets, border and texture. UpdateLayout is the main entry point. It copies the level's
 * definition, fetches or creates its saved stats through SuperLuckyRecordManager, and derives the
 * unlocked and completed flags. It then refreshes each visual from those stats. Lock visuals are
 * driven through Animator triggers, and the flags set here decide which lock state plays when the
 * object is enabled again.
 */
namespace Melbetix.SuperLucky.Ui
{
	using I2.Loc;
	using Melbetix.SuperLucky.Achievements;
	using Melbetix.SuperLucky.Records;
	using Melbetix.SuperLucky.WorldMap;
	using Melbetix.Unity;
	using Melbetix.Unity.Audio;
	using System;
	using System.Collections.Generic;
	using UnityEngine;
	using UnityEngine.UI;

	public class LevelSelectButton : MonoBehaviour
	{
		SuperLuckyRecordManager.LevelInfo levelInfo;
		SuperLuckyLevelStats levelStats;

		[SerializeField] private GameObject lockedLevel;
		[SerializeField] private GameObject uncompletedLevel;
		[SerializeField] private GameObject normalLevel;

		public bool levelCompleted { get; set; }
		public bool isUnlocked { get; set; }
		public bool isHidden { get; set; }
		public bool isGate { get; set; }

		string levelToLoad;
		string levelName;
		string unlockedText;
		string lockedText;
		int shamrocksInLevel;
		int shamrockRequirement;
		UnityEngine.Texture levelTexture;

		[SerializeField] private GameObject[] luckyLettersCollected;
		[SerializeField] private GameObject ShamrockDisplay;
		/// <summary>
		/// Four slots, filled from the children of ShamrockDisplay on each UpdateShamrock.
		/// </summary>
		private GameObject[] shamrocksCollected = new GameObject[4];
		[SerializeField] private Mesh[] _cloverMeshes;
		[SerializeField] private GameObject[] _borders;
		/// <summary>
		/// Starts at 0, so the first UpdateBorder switches off border 0 before turning on the
		/// region's border.
		/// </summary>
		private int currentBorder = 0;

		[SerializeField] private Animator _lockAndKey;

		[SerializeField] private bool _rotateToCamera = true;

		public string LevelToLoad { get { return levelToLoad; } set { levelToLoad = value; } }
		public string LevelName { get { return levelName; } set { levelName = value; } }
		public string UnlockedText { get { return unlockedText; } set { unlockedText = value; } }
		public string LockedText { get { return lockedText; } set { lockedText = value; } }
		public int ShamrocksInLevel { get { return shamrocksInLevel; } set { shamrocksInLevel = value; } }
		public int ShamrockRequirementToUnlock { get { return shamrockRequirement; } set { shamrockRequirement = value; } }
		public Texture LevelTexture { get { return levelTexture; } set { levelTexture = value; } }

		private void UpdateLuckyLetters()
		{
			string letter = string.Empty;
			// Each indicator is hidden first and shown again only if the stats hold the
			// "lucky_letter_" key with the letter assigned to its index.
			for (int i = 0; i < luckyLettersCollected.Length; ++i)
			{
				luckyLettersCollected[i].SetActive(false);
				switch (i)
				{
					case 0:
						letter = "l";
						break;
					case 1:
						letter = "u";
						break;
					case 2:
						letter = "c";
						break;
					case 3:
						letter = "k";
						break;
					case 4:
						letter = "y";
						break;
				}

				if (levelStats.HasCollectedItem("lucky_letter_" + letter))
				{
					luckyLettersCollected[i].SetActive(true);
				}
			}
		}

		private void UpdateShamrock()
		{
			Array.Clear(shamrocksCollected, 0, shamrocksInLevel);

			// Every socket child is stored and hidden, so the later passes only have to switch on
			// collected ones.
			for (int i = 0; i < ShamrockDisplay.transform.childCount; ++i)
			{
				shamrocksCollected[i] = ShamrockDisplay.transform.GetChild(i).gameObject;
				shamrocksCollected[i].SetActive(false);
			}

			// A level without shamrocks gets no clover border mesh and shows no sockets.
			if (shamrocksInLevel <= 0)
			{
				this.transform.Find("CloverUIBorder04").gameObject.GetComponent<MeshFilter>().sharedMesh = null;
				return;
			}

			GameObject cloverBorder = this.transform.Find("CloverUIBorder04").gameObject;
			// The border mesh is picked by count, so a level with 3 shamrocks uses
			// _cloverMeshes[2].
			Mesh cloverMesh = _cloverMeshes[shamrocksInLevel - 1];
			cloverBorder.GetComponent<MeshFilter>().sharedMesh = cloverMesh;


			// New collections reported by ShamrockCollectionManager are lit by index before the
			// saved stats are checked below.
			if (ShamrockCollectionManager.Instance.HasNewCollection())
			{
				List<int> newShamrockIndices = ShamrockCollectionManager.Instance.GetNewShamrockCollections();

				foreach (int shamrockIndex in newShamrockIndices)
				{
					shamrocksCollected[shamrockIndex].SetActive(true);
					Debug.Log("PLAYED EFFECT NEW HSAMROCK WOOO");
				}
			}

			for (int i = 0; i < shamrocksCollected.Length; ++i)
			{
				if (i >= shamrocksInLevel)
				{
					break;
				}

				// Permanent stats shamrock1 to shamrockN, with N the level's count, decide which
				// sockets stay lit.
				if (levelStats.GetPermanentIntStat("shamrock" + (i + 1)) != 0)
				{
					shamrocksCollected[i].SetActive(true);
				}
			}
		}

		private void UpdateTexture()
		{
			// Completion takes priority over the lock state when picking the texture.
			if (levelCompleted)
			{
				this.GetComponent<Renderer>().material.mainTexture = normalLevel.GetComponent<Renderer>().material.mainTexture;
				return;
			}

			if (!isUnlocked)
			{
				this.GetComponent<Renderer>().material.mainTexture = lockedLevel.GetComponent<Renderer>().material.mainTexture;
				return;
			}

			if (!levelCompleted && isUnlocked)
			{
				this.GetComponent<Renderer>().material.mainTexture = uncompletedLevel.GetComponent<Renderer>().material.mainTexture;
				return;
			}
		}

		public void ShakeLock()
		{
			_lockAndKey.SetTrigger("Shake");
			// Gate levels replace their locked text with a fixed clover message once shaken.
			if (isGate)
				lockedText = "You need more clovers to unlock this level!";
		}

		public void UnlockLevel()
		{
			isUnlocked = true;
			UpdateLock();
		}

		private void UpdateBorder(int regionIndex)
		{
			_borders[currentBorder].SetActive(false);
			_borders[regionIndex].SetActive(true);

			currentBorder = regionIndex;
		}

		private void UpdateLock()
		{
			// Each branch clears pending triggers first, so one left from an earlier state, such
			// as Shake, does not fire on top of the new one.
			if (levelCompleted)
			{
				ResetLockTriggers();
				_lockAndKey.gameObject.SetActive(false);
				return;
			}
			if (!isUnlocked)
			{
				_lockAndKey.gameObject.SetActive(true);
				ResetLockTriggers();
				_lockAndKey.SetTrigger("Reset");
				return;
			}
			if (!levelCompleted && isUnlocked)
			{
				_lockAndKey.gameObject.SetActive(true);
				ResetLockTriggers();
				_lockAndKey.SetTrigger("Reset");
				// Reset, Open and LockScaleOut are set in that order for a level that is unlocked
				// but not yet completed.
				_lockAndKey.SetTrigger("Open");
				_lockAndKey.SetTrigger("LockScaleOut");
				return;
			}
		}

		private void ResetLockTriggers()
		{
			_lockAndKey.ResetTrigger("Reset");
			_lockAndKey.ResetTrigger("Open");
			_lockAndKey.ResetTrigger("Shake");
			_lockAndKey.ResetTrigger("LockScaleOut");
			_lockAndKey.ResetTrigger("LockScaleIn");
		}

		public void UpdateLayout(LevelInfo buttonData, int regionIndex)
		{
			levelToLoad = buttonData.Scene;
			levelName = buttonData.GetLocalizedName();
			isGate = buttonData.IsGate;

			unlockedText = buttonData.UnlockedText;
			lockedText = buttonData.LockedText;

			shamrocksInLevel = buttonData.NumberOfShamrocksInLevel;
			shamrockRequirement = buttonData.ShamrockCountRequirement;

			// Creates the level's record if it does not exist yet, so levelStats is set for the
			// refreshes below.
			levelInfo = SuperLuckyRecordManager.Instance.GetOrCreateLevelInfo(levelToLoad);
			levelStats = levelInfo.LevelStats;

			isUnlocked = levelStats.IsLevelUnlocked();
			levelCompleted = levelStats.WasLevelComplete();

			// Layouts
			UpdateLuckyLetters();
			// These refreshes read levelStats and shamrocksInLevel, so they must follow the
			// assignments above.
			UpdateShamrock();
			UpdateBorder(regionIndex);
			UpdateLock();
		}

		public void HideSockets()
		{
			ShamrockDisplay.SetActive(false);
		}

		public void ShowSockets()
		{
			ShamrockDisplay.SetActive(true);
		}

		private void OnEnable()
		{
			// Uses whatever flags were set last; before any UpdateLayout both are false and the
			// locked state shows.
			UpdateLock();
		}

		private void Awake()
		{
		}

		private void Update()
		{
			if (_rotateToCamera)
			{
				// Sets a fixed world rotation of 180 degrees around Y every frame, overriding any
				// parent rotation.
				transform.rotation = Quaternion.Euler(0.0f, 180.0f, 0.0f);
			}
		}
	}
}
