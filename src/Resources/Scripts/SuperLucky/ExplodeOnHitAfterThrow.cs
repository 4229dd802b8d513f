/*
 * Makes a thrown pickup explode on a qualifying collision. A ThrownEvent primes it and starts any
 * collider scaling. Once primed, a hit damages within DamageRadius, plays ExplodeEffect and
 * destroys the object.
 */
using UnityEngine;
using Melbetix;
using Melbetix.SuperLucky.Gameplay.Pickups;
using Melbetix.Unity.Events;
using Melbetix.Unity.Debug;
using Melbetix.Unity.Audio;
using Melbetix.Core;

public class ExplodeOnHitAfterThrow : Element
{
	public float PrimeAfterSeconds = 0.2f;

	public float DamageRadius = 3f;

	public string ExplodeEffect;

	public bool DestroyOnTouchPlayer;

	public bool Primed;

	public bool DamagePlayer;

	private bool _hasExploded;

	private int _playerLayer;

	public ScaleSphereColliderOverTime ColliderScaler;

	void OnThrow(PickupController.ThrownEvent e)
	{
		if(ColliderScaler != null)
		{
			ColliderScaler.Play();
		}

		Primed = true;
		SendMessage("Prime", SendMessageOptions.DontRequireReceiver);
	}

	void Start()
	{
		Events.RegisterEventHandler<PickupController.ThrownEvent>(OnThrow);
		_playerLayer = LayerMask.NameToLayer("Player");
	}

	void OnCollisionEnter(Collision col)
	{
		if(_hasExploded)
		{
			return;
		}

		if(Primed)
		{
			// Hits on the player layer are ignored unless DestroyOnTouchPlayer is set.
			// _hasExploded stops a second collision before Destroy takes effect from repeating the
			// blast.
			if(DestroyOnTouchPlayer || (col.gameObject.layer != _playerLayer))
			{
				_hasExploded = true;

				HelperFunctions.DamageInRadius(gameObject, DamageRadius, DamagePlayer);

				EffectUtil.PlayEffect(this, ExplodeEffect);

				Destroy(gameObject);
			}
		}
	}
}
