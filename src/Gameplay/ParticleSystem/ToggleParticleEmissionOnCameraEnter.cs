/*
 * Sets the particle emission rate to InsideValue when the first camera eye enters the trigger and
 * to OutsideValue when the last one leaves. Each value is applied immediately rather than lerped.
 */
using UnityEngine;

public class ToggleParticleEmissionOnCameraEnter : TriggerOnCameraEyeTrigger 
{
	public enum State{None, CameraInside, CameraOutside};

	public State CameraState {
		get
		{
			return _state;
		}
		private set
		{
			_state = value;
		}
	}

	State _state = State.None;

	[Tooltip("Which ParticleSystem to modify?")]
	public ParticleSystem particle;

	[Tooltip("Lerps to this value when the camera is outside")]
	public float OutsideValue = 0;

	[Tooltip("Lerps to this value when the camera is inside")]
	public float InsideValue = 100f;

	float CurrentValue;


	protected override void OnFirstEyeEnter()
	{
		particle.emissionRate = InsideValue;
	}

	protected override void OnLastEyeExit()
	{
		particle.emissionRate = OutsideValue;
	}

	void Start () 
	{
		
	}
	
	// Update is called once per frame
	void Update () 
	{
		
	}
}
