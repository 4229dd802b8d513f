using System;
using System.Collections.Generic;
using Melbetix.Unity.Debug;
using UnityEngine;

namespace Melbetix.SuperLucky.Interactions
{
	public class SwipeInteractionEvent : InteractionEvent
	{
		public int DamageAmount;
		public int ComboNumber;
		public Vector3 Direction { get; private set; }
		public float SmashSpeed { get; private set; }
		public float TargetlessSpeed { get; private set; }
		public bool IsStomp { get; private set; }
		public Collider Target { get; private set; }
		private Action<UnityEngine.Object> _ignoreCallback;
		private List<GameObject> _targetedObjects;
		private SwipeResultReaction _swipeResultReaction;

		public SwipeResultReaction SwipeResultReaction
		{
			get { return _swipeResultReaction; }
			set
			{
				// Increase reaction, but never reduce it (as we may have already smashed it)
				if(value > _swipeResultReaction)
				{
					_swipeResultReaction = value;
				}
			}
		}

		public SwipeInteractionEvent(Component source, Collider target, int damageAmount, int comboNumber, Vector3 direction, float speed, float noTargetSpeed, Action<UnityEngine.Object> ignoreCallback = null, List<GameObject> targetedObjects = null, bool isStomp = false) : 
			base(source)
		{
			Target = target;
			ComboNumber = comboNumber;
			DamageAmount = damageAmount;
			Direction = direction;
			SmashSpeed = speed;
			TargetlessSpeed = noTargetSpeed;
			IsStomp = isStomp;
			_ignoreCallback = ignoreCallback;
			_targetedObjects = targetedObjects;
		}

		/// <summary>
		/// Mark a game object as targeted by the swipe (that is, it should not have a specific reaction to it)
		/// </summary>
		/// <param name="go"></param>
		public void MarkAsTargeted(GameObject go)
		{
			if(_targetedObjects == null)
				return;

			_targetedObjects.Add(go);
		}

		/// <summary>
		/// Query whether a hit object has been targeted by another player (so we shouldn't have a targeted reaction to it)
		/// </summary>
		/// <param name="go"></param>
		/// <returns></returns>
		public bool HasTargeted(GameObject go)
		{
			if(_targetedObjects == null || go == null)
				return false;

			return _targetedObjects.Contains(go);
		}

		/// <summary>
		/// Ignore this object and let the swipe pass through it.
		/// </summary>
		/// <param name="go"></param>
		public void Ignore(UnityEngine.Object go)
		{
			if(_ignoreCallback != null)
			{
				try
				{
					_ignoreCallback(go);
				}
				catch(Exception e)
				{
					DebugMelbetix.LogException(e);
				}
			}
		}
	}
}
