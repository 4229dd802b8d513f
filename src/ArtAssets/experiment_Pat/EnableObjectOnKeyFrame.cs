/*
 * Toggles a chosen GameObject, component and particle system when an AnimationEffects source
 * raises a named animation event. Start subscribes TriggerCallback to the source's
 * AnimationCallback once, and OnDestroy removes it. Each callback then checks the event name and
 * applies the _enable flag to every target that is assigned.
 */
using UnityEngine;
namespace Melbetix.SuperLucky.Events
{
	/// <summary>
	/// Enables / disables a gameobject or component when an animation keyframe occurs.
	/// </summary>
	[System.Obsolete("Use Robins Handing Bag of Tricks(SharedTriggerable) instead.")]
	[AddComponentMenu("")] // Hide in menu.
	public class EnableObjectOnKeyFrame : MonoBehaviour
	{

		[SerializeField]
		private string _animKeyFrameEvent;
		[SerializeField]
		private AnimationEffects _animationEffects;
		[SerializeField]
		private GameObject _objectToEnable;
		[SerializeField]
		private MonoBehaviour _compToEnable;
		[SerializeField]
		private ParticleSystem _particleSystsem;
		[SerializeField]
		private bool _enable = true;

		/// <summary>
		/// Records whether Start subscribed, so OnDestroy only unsubscribes a handler that was
		/// actually added.
		/// </summary>
		private bool _addedDelegate = false;
		// Use this for initialization
		void Start()
		{
			if (!_addedDelegate && _animationEffects != null)
			{
				_animationEffects.AnimationCallback += new AnimationEffects.AnimationEventDelegate(TriggerCallback);
				_addedDelegate = true;
			}
		}

		void OnDestroy()
		{
			if (_addedDelegate && _animationEffects != null)
			{
				_animationEffects.AnimationCallback -= new AnimationEffects.AnimationEventDelegate(TriggerCallback);
			}
		}

		private void TriggerCallback(string eventName)
		{
			// Matching ignores case, so "Fire" and "FIRE" both trigger, and each unassigned target
			// is skipped.
			if (string.Compare(eventName, _animKeyFrameEvent, System.StringComparison.OrdinalIgnoreCase) == 0)
			{
				if (_objectToEnable != null)
				{
					_objectToEnable.SetActive(_enable);
				}
				if (_compToEnable != null)
				{
					_compToEnable.enabled = _enable;
				}

				if (_particleSystsem != null)
				{
					if (_enable)
					{
						_particleSystsem.Play();
					}
					else
					{
						_particleSystsem.Stop();
					}
				}
			}
		}
    }
}
