/*
 * Runs a timed collection challenge that starts once the triggering object is gone: the items are
 * revealed one at a time over ActivationDuration, and the player has until the grace period ends
 * to destroy every one. Start decides the item order, hides the items, and keeps an inactive clone
 * and the parent of each. Update counts the items still alive, drives the timer audio parameter,
 * the warning and the flashing, and schedules the reward when none remain. If EnableSequence runs
 * out first, Fail rebuilds the items and the trigger from the clones so the challenge can restart;
 * LoadCheckpoint replays a saved outcome.
 */
using UnityEngine;
using System.Collections.Generic;
using Melbetix.SuperLucky.Gameplay.Trinkets;
using Melbetix.Unity.Audio;

public class TimedSequenceChallenge : MonoBehaviour
{
	public float ActivationDuration = 1f;
	public float GracePeriodAfterActivationComplete = 3f;
	public float RewardDelay = 0.1f;

	public GameObject TriggeringObject;
	/// <summary>
	/// Inactive clone made in Start; Fail instantiates the trigger again from it, since the live
	/// one is gone once the challenge starts.
	/// </summary>
	private GameObject _originalTriggeringObject;
	private Transform _originalTriggeringParent;

	/// <summary>
	/// Index-aligned with SequenceItems, so Fail can rebuild each slot from the clone and parent at
	/// the same index.
	/// </summary>
	private List<GameObject> _originalSequence = new List<GameObject>();
	private List<Transform> _originalSequenceParents = new List<Transform>();
	
	public GameObject First;

	[SerializeField]
	private List<GameObject> SequenceItems;
	
	public GameObject Reward;
	
	private bool _startedSequence;
    private bool _replacedLastCollectedSound = false;
	
	public float SlowFlashInterval = 1f;
	public float FastFlashInterval = 0.25f;
	public const float FastFlashTimeRemaining = 2f;
	/// <summary>
	/// Time.time after which Update runs its next flash pass.
	/// </summary>
	private float _nextFlash;
	
	/// <summary>
	/// Time.time at which the grace period ends, set when EnableSequence begins.
	/// </summary>
	private float _endTime;
	
	private bool _rewardActivated;

	public string SFXTimerStart = "Foxberry_TimerStart";
	public string SFXTimerRTPC = "RTPC_FoxberryTimer";

	public string SFXSuccess = "Foxberry_CollectionComplete";
	public string SFXFail = "Foxberry_CollectionFail";
	public string SFXEndWarning = "Foxberry_CollectionEndWarning";

	private bool _playedWarning = false;
			
	void ActivateReward()
	{
		MelbetixAudio.PostEvent(SFXSuccess);
		if(Reward != null)
		{
			Reward.SetActive(true);
			PlayEffectOnEnable.PrimeAndPlay(Reward); 
		}
		Destroy(gameObject);
	}
	
	void Fail()
	{
		// Stopping the coroutine first keeps a running EnableSequence from enabling items or
		// calling Fail again after this reset.
		StopAllCoroutines();
		MelbetixAudio.PostEvent(SFXFail);
		//reset;
		for(int x=0; x<SequenceItems.Count; x++)
		{
			GameObject item = SequenceItems[x];
			if(item != null)
				Destroy(item);
			// The clones are inactive, so rebuilt items stay hidden until the next EnableSequence
			// reveals them.
			SequenceItems[x] = GameObject.Instantiate(_originalSequence[x], _originalSequenceParents[x]);
		}
		// Clearing the flag lets Update start a new run once the revived trigger is gone again.
		_startedSequence = false;
		_playedWarning = false;
		_endTime = 0f;
		_nextFlash = 0f;
		if(_originalTriggeringObject != null)
		{
			TriggeringObject = GameObject.Instantiate(_originalTriggeringObject, _originalTriggeringParent);
			TriggeringObject.SetActive(true);
		}
	}
	
	void DoSequence()
	{
		if(_startedSequence)
			return;
		
		_startedSequence = true;
		StartCoroutine(EnableSequence());
	}

	bool LoadCheckpoint()
	{
		bool wasSubmitted = false;
		// A saved true grants the reward at once; a saved false resets to the idle state. The
		// result tells whether any saved state existed.
		if(CheckpointManager.TryGetResetInfo<bool>(this, out wasSubmitted))
		{
            if (wasSubmitted)
			{
				if(TriggeringObject != null)
				{
					TriggeringObject.SetActive(false);
				}
				_rewardActivated = true;
				ActivateReward();
			}
			else
			{
				Fail();
            }
			return true;
		}
		return false;
	}
	
	// Use this for initialization
	void Start ()
	{
		if(TriggeringObject != null)//HACK: triggering object does not persist upon death
		{
			// Kept inactive so it stays hidden until Fail revives it.
			_originalTriggeringObject = GameObject.Instantiate(TriggeringObject);
			_originalTriggeringObject.SetActive(false);
			_originalTriggeringParent = TriggeringObject.transform.parent;
		}

        _replacedLastCollectedSound = false;
		// Outside normal mode only this component is removed, leaving the items and reward as they
		// are.
		if(Game.ActiveMode != null && !(Game.ActiveMode is NormalModeController))
		{
			Destroy(this);
			return;
		}
		// Greedy nearest-neighbour order: children at x=5, 1 and 3 with a start at 0 give 1, 3, 5,
		// each pick becoming the next search origin. The strict comparison gives ties to the
		// earlier child.
		if(SequenceItems.Count == 0)
		{
			SequenceItems = new List<GameObject>(transform.childCount);
			LinkedList<GameObject> remainingItems = new LinkedList<GameObject>();
			for(int x=0; x<transform.childCount; x++)
			{
				remainingItems.AddLast(transform.GetChild(x).gameObject);
			}
			Vector3 startingSearchPoint = transform.position;
			if(First != null)
				startingSearchPoint = First.transform.position;
			while(remainingItems.Count > 0)
			{
				LinkedListNode<GameObject> current = remainingItems.First;
				LinkedListNode<GameObject> closest = current;
				float closestDistSqr = -1;
				while(current != null)
				{
					LinkedListNode<GameObject> next = current.Next;
					float currDist = (current.Value.transform.position-startingSearchPoint).sqrMagnitude;
					if(closestDistSqr < 0 || currDist < closestDistSqr)
					{
						closestDistSqr = currDist;
						closest = current;
					}
					current = next;
				}
				SequenceItems.Add(closest.Value);
				startingSearchPoint = closest.Value.transform.position;
				remainingItems.Remove(closest);
			}
		}
		SequenceItems.RemoveAll(x=>x==null); //In case lookup fails for any references, we need to be able to find them. This offers a level of forgiveness that previously might cause core functionality to break.
		
		for(int x=0; x<SequenceItems.Count; x++)
		{
			GameObject item = SequenceItems[x];
			item.SetActive(false);
			Trinket trinket = item.FindComponent<Trinket>();
			if(trinket != null)
			{
				trinket.IgnorePermanence = true;
			}
			// The clone is taken after the item is deactivated, so every clone starts hidden.
			_originalSequence.Add(GameObject.Instantiate(item));
			_originalSequenceParents.Add(item.transform.parent);
		}	
		if(Reward != null)	
			Reward.SetActive(false);
	}
	
	// Update is called once per frame
	void Update ()
	{
		if(!_startedSequence)
		{
			if(TriggeringObject == null)
				DoSequence();
			return;
		}
		// Destroyed items compare equal to null, so this counts only the items still in play.
		int currentItemCount = 0;
		GameObject lastItem = null;
		for(int x=0; x<SequenceItems.Count; x++)
		{
			if(SequenceItems[x] != null)
			{
				currentItemCount++;
				lastItem = SequenceItems[x];
			}
		}
		
		if(currentItemCount > 0)
		{
			_rewardActivated = false;
			float remaining = _endTime - Time.time;
			
			// With ActivationDuration 1 and grace 3, totalRemaining is 2; at 1 s left faded is
			// 0.5, and it clamps to 0 above 2 s and to 1 at or below 0.
			float totalRemaining = GetTotalDuration() - FastFlashTimeRemaining;
			float faded = totalRemaining > 0 ? (1f - Mathf.Clamp01(remaining/totalRemaining)) : 0f;

			MelbetixAudio.SetRTPC(SFXTimerRTPC, faded);

			if(!_playedWarning && remaining < FastFlashTimeRemaining)
			{
				_playedWarning = true;
				MelbetixAudio.PostEvent(SFXEndWarning);
			}

			if(Time.time > _nextFlash)
			{
				// The flash interval shrinks from SlowFlashInterval toward FastFlashInterval as
				// faded rises.
				float flashInterval = Mathf.Lerp(SlowFlashInterval, FastFlashInterval, faded);
				_nextFlash = Time.time + flashInterval;
				for(int x=0; x<SequenceItems.Count; x++)
				{
					GameObject item = SequenceItems[x];
					if(item != null && item.activeInHierarchy)
					{
						FlashRenderersThenDestroySelf flasher = item.EnsureComponent<FlashRenderersThenDestroySelf>();
						flasher.ManualFlash = true;
						flasher.DoFlash();
					}
				}
			}
			// Swaps the collect sound once, only on the final remaining item.
			if(currentItemCount == 1 && lastItem != null && !_replacedLastCollectedSound)
            {
                var collectable = lastItem.GetComponent<Melbetix.SuperLucky.Gameplay.Pickups.FairyCollectable>();

                if (collectable != null)
                {
                    collectable.CollectSound = "foxberry_collect_last_coin";
                    _replacedLastCollectedSound = true;
                }
            }
		}
		else if(!_rewardActivated)
		{
			// The flag is set before the delayed call so later frames don't schedule
			// ActivateReward again.
			_rewardActivated = true;
			StaticCoroutine.Do(ActivateReward, RewardDelay);
		}
	}

	private float GetTotalDuration()
	{
		return ActivationDuration + GracePeriodAfterActivationComplete;
	}
	
	System.Collections.IEnumerator EnableSequence()
	{
		if(SequenceItems.Count == 0)
			yield break;
		
		// Each item gets an equal slice: 4 items over 1 s appear 0.25 s apart. The wait after the
		// last item means the grace period starts at ActivationDuration, matching _endTime.
		float enableDelay = ActivationDuration / SequenceItems.Count;
		_endTime = Time.time + GetTotalDuration();
		MelbetixAudio.PostEventAttached(SFXTimerStart, transform);
		MelbetixAudio.SetRTPC(SFXTimerRTPC, 0);
		for(int i=0; i<SequenceItems.Count; i++)
		{
			GameObject currentItem = SequenceItems[i];
			if(currentItem != null)
			{
				PlayEffectBeforeEnable playEffectBeforeEnable = currentItem.GetComponent<PlayEffectBeforeEnable>();
				TimedSequenceItem timedSequenceItem = currentItem.GetComponent<TimedSequenceItem>();
				if(timedSequenceItem != null)
				{
					timedSequenceItem.ApplyMaterials(i);
				}
				if(playEffectBeforeEnable != null)
				{
					playEffectBeforeEnable.DoTheThing();
				}
				else
				{
					currentItem.SetActive(true);
					PlayEffectOnEnable.PrimeAndPlay(currentItem);
				}
			}
			yield return new WaitForSeconds(enableDelay);
		}
		yield return new WaitForSeconds(GracePeriodAfterActivationComplete);
		// Reached only while this object still exists; ActivateReward destroys it, which ends the
		// coroutine.
		Fail();
	}
}
