/*
 * Turns a kinematic or constrained prop into a free physics object when it is bumped, caught in an
 * area effect or tail-swiped by the player, adding a push and playing a sound. It can then snap
 * the prop back to its starting pose after _lifeTime seconds. All three triggers funnel into
 * BecomeLive, which skips props that are already free or farther than _maxDistanceFromCameraToWork
 * from the main camera.
 */
using System;
using System.Linq;
using Melbetix.Events;
using Melbetix.SuperLucky.Gameplay.Player;
using Melbetix.Unity.Audio;
using UnityEngine;

using Random = UnityEngine.Random;

public class BecomeLiveObjectOnHit : MonoBehaviour
{
	private Vector3 _initialPosition;
	private Quaternion _initialRotation;
	[SerializeField] private float _lifeTime = 4;
	[SerializeField] private bool _resetAfterLifeTimeEnd = true;
	[SerializeField] private float _speedOnHit = 2f;
	[SerializeField] private string _sound = "FlowerPop";
	[SerializeField] private string _reboundEffect = "Mushroom Topple";
	[SerializeField] private float _maxDistanceFromCameraToWork = 30.0f;
	[SerializeField] private bool _addForceWhenBecomingLive = true;

	private void BecomeLive ( Vector3 direction )
	{
		Rigidbody body = GetComponent<Rigidbody>();
		// Only a body that is still kinematic or constrained counts as dormant, so repeated hits
		// on a live prop add no further push.
		if (body != null && (body.isKinematic || body.constraints != RigidbodyConstraints.None))
		{
			bool canBeLive = true;

			if (Camera.main != null)
			{
				float sqrDistance = ( Camera.main.transform.position - transform.position ).sqrMagnitude;
				if ( sqrDistance > _maxDistanceFromCameraToWork * _maxDistanceFromCameraToWork )
				{
					canBeLive = false;
				}
			}
			
			if ( canBeLive )
			{
				body.isKinematic = false;
				body.constraints = RigidbodyConstraints.None;
				body.velocity = body.velocity + direction * _speedOnHit;
			
				if (_resetAfterLifeTimeEnd)
				{
					// After _lifeTime seconds the body is made kinematic again and moved back to
					// its saved pose; constraints are not restored.
					HelperFunctions.DelayAction(this, () => {
						EffectUtil.PlayEffect(this, _sound, false, false);
						body.isKinematic = true;
						transform.position = _initialPosition;
						transform.rotation = _initialRotation;
						EffectUtil.PlayEffect(this, _reboundEffect, false, false);
					}, _lifeTime);
				}

				if (!string.IsNullOrEmpty(_sound))
				{
					MelbetixAudio.PostEventAt(_sound, base.transform.position);
				}
			}
		}
	}

	private void OnCollisionEnter (Collision collision) 
	{
		if ( _addForceWhenBecomingLive )
			BecomeLive( Vector3.up * 2.0f + ( transform.position - collision.contacts[0].point ) * 0.3333333f );
		else
			BecomeLive( Vector3.zero );
	}

	private void OnAOEEvent (AreaOfEffectEvent e)
	{
		if ( _addForceWhenBecomingLive )
			BecomeLive( Vector3.up * 2.0f + ( transform.position - e.Origin ) * 0.3333333f );
		else
			BecomeLive( Vector3.zero );
	}

	private void Start()
	{
		// Saves the rest pose used by the delayed reset before any hit can move the prop.
		this._initialPosition = this.transform.position;
		this._initialRotation = this.transform.rotation;
		// Make flowers move away from the player
		this.RegisterEventHandler<PlayerCollisionEvent>( OnPlayerCollision, true );
		this.RegisterEventHandler<AreaOfEffectEvent>(OnAOEEvent, true);
	}

	private void OnPlayerCollision( PlayerCollisionEvent e )
	{
		if ( e.CollisionType == PlayerCollisionType.TailSwipe )
		{
			if ( _addForceWhenBecomingLive )
			{
				Vector3 force = ( transform.position - e.Controller.transform.position ).normalized;
				// Pushes away from the player's position at a random 4 to 6 units plus 2 up,
				// before _speedOnHit scales it.
				BecomeLive( force * Random.RandomRange( 4.0f, 6.0f ) + Vector3.up * 2.0f );
			}
			else
				BecomeLive( Vector3.zero );
		}
	}
}
