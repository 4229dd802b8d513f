using Melbetix.SuperLucky.Events;
using UnityEngine;

namespace Melbetix.SuperLucky.UnlockTracking
{
	/// <summary>
	/// Add this behaviour to any visual unlockables that should be hidden when an item is locked and revealed when the item is unlocked.
	/// </summary>
	public class UnlockableAttachment : Element
	{
		public Unlockable Unlockable;

		public string InspectSequenceStartTrigger = "InspectUnlockStart";
		public string InspectSequenceEndTrigger = "InspectUnlockEnd";

		public GameObject UnlockedVisuals;
		public GameObject LockedVisuals;
		public GameObject ReadyToUnlockVisuals;

		public Animator CinematicSequenceAnimator;

		[HideInInspector] public Vector3 InitialPosition;
		[HideInInspector] public Quaternion InitialRotation;

		private bool _wasOpened = false;


		private void Start()
		{
			bool unlocked = Unlockable != null && UnlockTracker.Instance.IsItemUnlocked(Unlockable);

			// Turn on one of the two states, corresponding to whether the unlockable is unlocked. If it is
			// unlocked do not consider it "new" anymore, so disable the ready to unlock visuals (as well as the attachment itself)
			LockedVisuals.SetActive(!unlocked);
			UnlockedVisuals.SetActive(unlocked && _wasOpened);
			ReadyToUnlockVisuals.SetActive(unlocked && !_wasOpened);

			InitialPosition = transform.position;
			InitialRotation = transform.rotation;
		}

		private void OnDisable()
		{
			Events.RemoveEventHandler<InspectUnlockEvent>(OnInspectUnlock);
		}

		private void OnEnable()
		{
			Events.RegisterEventHandler<InspectUnlockEvent>(OnInspectUnlock);
		}

		private void OnInspectUnlock(InspectUnlockEvent e)
		{
			if (CinematicSequenceAnimator == null || string.IsNullOrEmpty(InspectSequenceStartTrigger) || string.IsNullOrEmpty(InspectSequenceEndTrigger))
				return;

			CinematicSequenceAnimator.SetTrigger(e.ShouldInspect ? InspectSequenceStartTrigger : InspectSequenceEndTrigger);
		}


		/// <summary>
		/// When you open an unlock, hide this state.
		/// </summary>
		public void OpenUnlock()
		{
			LockedVisuals.SetActive(false);
			UnlockedVisuals.SetActive(true);
			ReadyToUnlockVisuals.SetActive(false);

			_wasOpened = true;
		}


		/// <summary>
		/// Returns whether the unlock is opened by the player
		/// </summary>
		public bool IsOpened()
		{
			return _wasOpened;
		}
	}
}
