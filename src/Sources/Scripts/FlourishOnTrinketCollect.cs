/*
 * When the Trinket on the same object reports a collection, this turns off the listed behaviours
 * and any AutoRotate, then fires the animator trigger. After a delay it plays the effects and
 * destroys the object. Start hooks OnCollect to the trinket's callback, so without a Trinket
 * nothing happens.
 */
using UnityEngine;
using System.Collections.Generic;
using Melbetix.Unity.Effects;
using Melbetix.SuperLucky.Effects;

namespace Melbetix.SuperLucky.Gameplay.Trinkets {
	public class FlourishOnTrinketCollect : MonoBehaviour {
		[SerializeField] Animator _animator;
		[SerializeField] EffectData _effectData;
		[SerializeField] string _animTrigger = "Activate";
		/// <summary>
		/// Seconds from collection until Splode runs.
		/// </summary>
		[SerializeField] float _splodeDelay = 1.1f;
		[SerializeField] List<Behaviour> _componentsToDisable;

		void OnCollect() {
			for (int i = 0; i < _componentsToDisable.Count; i++) {
				Behaviour b = _componentsToDisable[i];
				if (b == null)
					continue;
				b.enabled = false;
			}
			if (_animator != null) {
				AutoRotate rotate = _animator.GetComponent<AutoRotate>();
				if (rotate != null)
					rotate.enabled = false;
				_animator.enabled = true;
				_animator.SetTrigger(_animTrigger);
			}
			HelperFunctions.DelayAction(this, Splode, _splodeDelay);
		}

		void Splode() {
			if (_effectData != null) {
				// Effects spawn at the animator's position when there is one, otherwise at this
				// object's position.
				_effectData.DoEffects(_animator != null ? _animator.transform.position : transform.position);
			}
			Destroy(gameObject);
		}

		void Start() {
			Trinket t = GetComponent<Trinket>();
			if (t != null) {
				t.OnCollectCallback += OnCollect;
			}
		}
	}
}
