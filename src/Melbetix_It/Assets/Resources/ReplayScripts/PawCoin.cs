/*
 * A collectible coin that spins every frame and is collected either when the player enters its
 * trigger or when a BallHitEvent allows pickups. Start registers OnBallHit, which passes the
 * singleton player into OnPlayerEnter. The pickedUp flag makes any later call do nothing.
 */
using UnityEngine;
using Melbetix.SuperLucky.Gameplay.Player;
using Melbetix.SuperLucky._Old.Checkpoint;

public class PawCoin : TriggerOnPlayerTrigger {
	private bool pickedUp;
	public GameObject Coin;
	public GameObject Light;
	public string Sound = "CollectObjective";
	float rotationSpeed = 1f;
	public ParticleSystem halo;			
			
	public ParticleSystem PickupParticle;
    
	private void OnBallHit(BallHitEvent e) {
        if (e != null && !e.AllowCollectablePickups) {
			// Skip collecting this item while collectable pickups are disabled.
			return;
        }
        OnPlayerEnter(PlayerController.Instance);
    }

	void Start(){
	    Events.RegisterEventHandler<BallHitEvent>(OnBallHit);			
		}
				
	// Update is called once per frame
	
	void Update () {
			
				if (pickedUp) {
					// After pickup the spin rate grows by 37.5 per second, so it goes from 1 to
					// 38.5 after one second. Meanwhile the light range and halo size shrink until
					// the object is destroyed one second after pickup.
					rotationSpeed = rotationSpeed + (25f * 1.5f) * Time.deltaTime;		
					
				if (Light != null) {
                        Light.GetComponent<Light>().range = (Light.GetComponent<Light>().range - 7.5f * Time.deltaTime);
							}							
				if (halo != null) {
                       halo.startSize = (halo.startSize - 7.5f * Time.deltaTime);
							}
            
		} 
				
			Coin.transform.Rotate(new Vector3(0, 0, 60f) * Time.deltaTime*rotationSpeed);
		
		}
						
		protected override void OnPlayerEnter(PlayerController player) {
			if (!pickedUp) 
			{
			   pickedUp = true;
			   Coin.transform.scaleTo(1, new Vector3(0, 0, 0));
               Resettable.SetDestroyed(this);
               Destroy(gameObject, 1f);
							       
			   // Unparenting the particle system lets it keep playing after this object is
			   // destroyed.
			   PickupParticle.transform.parent = null;
			   PickupParticle.Play();
			
			Melbetix.Unity.Audio.MelbetixAudio.PostEvent(Sound);
			
			player.DoEmotion(PlayerVisualController.Emotion.Happy);
			}
	    }
	

	}
