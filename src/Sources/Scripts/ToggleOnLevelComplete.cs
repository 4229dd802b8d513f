/*
 * On Start, acts only if the level record reports the level complete. It then toggles the
 * configured objects and sets a permanent stat keyed by this object's name and the level name, so
 * the first completed load can be told apart from later ones. On that first load it can wait a
 * delay first, can skip the regular toggles, and also activates the first-time list.
 */
using UnityEngine;
using System.Collections;
using System.Collections.Generic;
using Melbetix.SuperLucky.Records;

namespace Melbetix.SuperLucky.Gameplay {

	public class ToggleOnLevelComplete : MonoBehaviour {

		[SerializeField] string _levelName;
		[SerializeField] float _delayWhenCompletedFirstTime;
		[SerializeField] bool _onlyToggleFirstTimeObjectsOnFirstTime;
		
		[SerializeField] List<GameObject> _objectsToToggleOn = new List<GameObject>();
		[SerializeField] List<GameObject> _objectsToToggleOff = new List<GameObject>();
		[SerializeField] List<GameObject> _objectsToToggleOnFirstTime = new List<GameObject>();

		void Start() {
			bool levelComplete = SuperLuckyRecordManager.Instance.LevelStats.WasLevelComplete();

			if (levelComplete) {
				string key = name + "_" + _levelName;

				// A stat of 0 counts as not yet toggled, and writing 1 right after makes every
				// later load take the repeat path.
				bool firstTimeToggled = SuperLuckyRecordManager.Instance.LevelStats.GetPermanentIntStat(key) == 0f;

				SuperLuckyRecordManager.Instance.LevelStats.SetPermanentStat(key, 1f);

				StaticCoroutine.Do(DoSequence(firstTimeToggled));
			}
		}

		IEnumerator DoSequence(bool firstTimeToggled) {

			if (firstTimeToggled && _delayWhenCompletedFirstTime > 0f) {
				yield return new WaitForSeconds(_delayWhenCompletedFirstTime);
			}

			if (!firstTimeToggled || !_onlyToggleFirstTimeObjectsOnFirstTime) {
				foreach (var o in _objectsToToggleOn) {
					o.SetActive(true);
				}

				foreach (var o in _objectsToToggleOff) {
					o.SetActive(false);
				}
			}

			if (firstTimeToggled) {
				foreach (var o in _objectsToToggleOnFirstTime) { 
					o.SetActive(true);
				}
			}
		}

	}
}
