using Melbetix.Unity.Audio;
using UnityEngine;
using Melbetix.SuperLucky.Gameplay.Player;

public class PlayParticleBasedOnPlayerSpeed : TriggerOnPlayerCollision {
	public ParticleSystem ParticleSystemToPlay;
	public float MinSpeedToPlay = -4.0f;
	
	public float ParticleSpeedPerUnitOfSpeed = 1.0f;

    public string LandSound = "LilyPad_Land";

	public float Cooldown = 0.25f;
	float _lastTrigger = -1.0f;
		
	void PlayParticle() {
		if (ParticleSystemToPlay != null && PlayerController.Instance != null) {

            // Might be better to track as constant value events on the player, but
            // this will work if the elevator is moving enough.
			float yVel = PlayerController.Instance.LowestRecentYVelocity;
		    if (yVel < MinSpeedToPlay) {
		        ParticleSystemToPlay.startSpeed = -yVel*ParticleSpeedPerUnitOfSpeed;
		        ParticleSystemToPlay.Play();
			    MelbetixAudio.PostEventAt(LandSound, transform.position);
		    }
		}
	}

	protected override void OnPlayerEnter(PlayerController player) {
		if (Time.time < _lastTrigger + Cooldown) {
			return;
		}
		_lastTrigger = Time.time;
		PlayParticle();
	}
}
