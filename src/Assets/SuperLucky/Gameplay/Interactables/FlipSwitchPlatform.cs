/*
 * Keeps a front/back facing flag for a platform and broadcasts a shared trigger each time it
 * flips; Start passes the initial orientation to a child Animator.
 */
using UnityEngine;
using Melbetix.SuperLucky.EditorHelpers;

namespace Melbetix.Assets.SuperLucky.Gameplay.Interactables
{
	public class FlipSwitchPlatform : MonoBehaviour
	{
		[SerializeField]
		[Tooltip("The sharedTrigger string to be sent")]
		[SharedTrigger(VisualLinkType.Trigger, true)]
		private string _sendTrigger;
		[SerializeField] private bool StartBackwards = true;
		private Animator _myAnimator;
		private bool _facingFront;
		// Use this for initialization
		void Awake ()
		{
			// Set in Awake so GetFacing is already correct before any Start runs.
			_facingFront = !StartBackwards;
		}

		void Start()
		{
			_myAnimator = this.gameObject.GetComponentInChildren<Animator>();
			if(_myAnimator != null)
				_myAnimator.SetBool("StartBackwards", StartBackwards);
		}

		public void ChangeFacing()
		{
			_facingFront = !_facingFront;
			
			// Sent after the toggle, so listeners that call GetFacing see the new facing.
			Melbetix.Unity.Events.SharedTrigger.Send(this, _sendTrigger, this.gameObject, Melbetix.Unity.Events.ClockworkTriggerType.Manual);
		}

		public bool GetFacing()
		{
			return _facingFront;
		}
	}
}
