/*
 * A pause-menu button that labels itself "quit" inside the latest hub scene and "return"
 * elsewhere; on click it closes the enclosing pause screen, reports a "Quit" level end and reloads
 * the last visited hub.
 */
using UnityEngine;
using I2.Loc;
using Melbetix.Unity.Audio;
using Melbetix.Unity.Config;
using Melbetix.SuperLucky.WorldMap;
using UnityEngine.SceneManagement;
using TMPro;
using Melbetix.SuperLucky.Global;
using Melbetix.SuperLucky.Records;

public class UILoadMetamapOnClick : UIButton 
{
	/// <summary>
	/// Set by the first accepted click and never cleared here, so repeat clicks do nothing.
	/// </summary>
	private bool _hasClicked;
	[SerializeField]
	private string _returnToBookTerm;
	[SerializeField]
	private string _quitGameTerm;
	[SerializeField]
	private TextMeshPro _label;

	private Localize _loc;

	void OnEnable()
	{
		_loc = _label.GetComponent<Localize>();
		IWorldMapManager worldMapManager = TypeRegistry.Resolve<IWorldMapManager>();
		bool isHubScene = SceneManager.GetSceneByName(worldMapManager.GetLatestHubScene()).Equals(SceneManager.GetActiveScene());
		_loc.SetTerm(isHubScene ? _quitGameTerm : _returnToBookTerm);
	}

	protected override void OnClick()
	{
		// While teleporting, the click plays a refusal sound and leaves the flag unset, so a later
		// click still works.
		if(Game.Teleporting)
		{
			MelbetixAudio.PostEvent("UI_MODE_BUTTON_NOPE", null);
			return;
		}

		if(_hasClicked == false)
		{
			_hasClicked = true;
			base.OnClick();



			UIPauseScreen pauseScreen = this.FindComponentUpwards<UIPauseScreen>();
			if(pauseScreen != null)
			{
				Destroy(pauseScreen.gameObject);
			}

			string lastHub = SuperLuckyRecordManager.Instance.ProfileStats.LastVisitedHub.GetValue();
			// This check uses the profile's recorded hub, not the world map manager source used
			// for the label.
			bool isHubScene = SceneManager.GetSceneByName(lastHub).Equals(SceneManager.GetActiveScene());
			if(isHubScene == true)
			{
				// No return follows, so the level end report and hub reload still run after the
				// exit call.
				GameHook.Instance.ExitGame();
			}
			GameConfiguration.Instance.SendLevelEnd("Quit");
			GameHook.Instance.LoadScene(lastHub, GameHook.LoadType.Reload);
		}
	}
}
