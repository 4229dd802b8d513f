/*
 * Loads another scene each time this component is enabled: a named scene goes through GameHook
 * with the chosen load type, otherwise the next level loads.
 */
namespace Melbetix.SuperLucky.Ui
{
	using Game = global::Game;
	using UnityEngine;

	public class GotoGameLevel : MonoBehaviour
	{
		[SerializeField] private string _nextLevelToLoad;
		[SerializeField] private GameHook.LoadType _loadType = GameHook.LoadType.Start;

		private void Awake()
		{
		}

		private void OnEnable()
		{
			GotoScene();
		}

		private void Start()
		{
		}

		public void GotoScene()
		{
			if (!string.IsNullOrEmpty(_nextLevelToLoad))
			{
				// With no GameHook instance, a named scene is skipped and nothing loads.
				if (GameHook.Instance != null)
				{
					GameHook.Instance.LoadScene(_nextLevelToLoad, _loadType);
				}
			}
			else
			{
				StartCoroutine(Game.LoadNextLevelAsync());
			}
		}
	}
}
