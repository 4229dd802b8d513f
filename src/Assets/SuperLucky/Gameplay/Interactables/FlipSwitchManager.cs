using UnityEngine;
using Melbetix.SuperLucky.EditorHelpers;

namespace Melbetix.Assets.SuperLucky.Gameplay.Interactables
{
	public class FlipSwitchManager : MonoBehaviour
	{
		[SerializeField] private FlipSwitchPlatform[] SwitchPlatforms;
		/// <summary>
		/// Solution[i] is the facing expected from SwitchPlatforms[i].
		/// </summary>
		[SerializeField] private bool[] Solution;
		//what to spawn when this is complete
		[SerializeField] private GameObject PuzzleReward;
		[SerializeField]
		[Tooltip("The sharedTrigger string to be sent")]
		[SharedTrigger(VisualLinkType.Trigger, true)]
		private string _sendTrigger;
		private bool _completed;


		// Use this for initialization
		void Start ()
		{
			//ensure the reward is hidden
			if(PuzzleReward != null)
				PuzzleReward.SetActive(false);
			
		}
		
		// Update is called once per frame
		void Update ()
		{
			if (_completed)
				return;
			//makes sure we have the same number of platforms and the solution
			if (SwitchPlatforms.Length == Solution.Length)
			{
				//if any of the arrays have the incorrect value we can abort
				for (int i = 0; i < SwitchPlatforms.Length; i++)
				{
					FlipSwitchPlatform platform = SwitchPlatforms[i];
					// A null platform is skipped, so its slot counts as solved; with every entry
					// null the puzzle completes on the first frame.
					if (platform != null)
					{
						if (platform.GetFacing() != Solution[i])
						{
							return;
						}
					}
				}
			}
			else {
				Debug.Log("WARNING: Length mismatch between number of platforms and number of solutions!");
				// A length mismatch never completes and logs this warning every frame.
				return;
			}

			//if we reach this point then we can complete puzzle
			_completed = true;
			// _completed is already set, so the reward and the trigger fire only once.
			CompletePuzzle();
		}

		//this function is where we can add any kind of thing to happen
		void CompletePuzzle()
		{
			if (PuzzleReward != null)
				PuzzleReward.SetActive (true);
			
			Melbetix.Unity.Events.SharedTrigger.Send(this, _sendTrigger, this.gameObject, Melbetix.Unity.Events.ClockworkTriggerType.Manual);
			
			//stop puzzle button animations
			foreach (FlipSwitchPlatform platform in SwitchPlatforms)
			{
				if (platform == null)
					continue;
				platform.GetComponent<Animator> ().enabled = false;
			}
		}
	}
}
