/*
 * Plays a scripted camera head-look for the player outside VR camera mode, either on enable or
 * when Play is called. A coroutine waits until the camera motor is ready, no scene transition is
 * running and the player exists. It then takes player control, clears velocity, fires an optional
 * animator trigger, waits the configured delay and hands itself to the flat-screen framing camera.
 * Control is not given back here; ReleasePlayer does that.
 */
using UnityEngine;
using System.Collections;

using Melbetix.SuperLucky.EditorHelpers;
using Melbetix.SuperLucky.Global;
using Melbetix.SuperLucky.Gameplay.Player;


namespace Melbetix.SuperLucky.Camera
{
	public class AutoHeadLookMoment : PlayerControlOverride 
	{
		[SerializeField] private bool _playOnEnable;

		public bool WaitsUntilFullyZoomedInToBeginAnimating;

		public string VerticalHeadLookAnimName;
		public string OrbitHeadLookAnimName;
		public float TimeToDisablePlayerInput;
		[Tooltip("Use for level start headlook")]
		public bool HardCutToHeadLook;
		[Tooltip("Use this if you only want to play part of the specified animation clip [0,1]")]
        public float AnimStartTime;
        public bool EndHeadLookAfterAnim = true;
		[SerializeField]private float _delayAfterInputDisableBeforeHeadLookBegins = 1f;

		[Tooltip("Use this if you only want to play part of the specified animation clip [0,1]")]
        public float AnimEndTime = 1f;


        [SerializeField]
		private string _playerAnimatorTriggerOnHeadLook ="AutoHeadLook";

		private void OnEnable()
		{
			if(_playOnEnable)
				Play();
		}

		public void Play()
        {
            if(!GameConfiguration.InVrCameraMode())
                StartCoroutine(BeginAutoHeadLook());			
		}

		public void LockPlayer()
		{
			TakeControl();
			PlayerController.Instance.ClearVelocity();
		}

		public void ReleasePlayer()
		{
			ReleaseControl();
		}
        
	    private IEnumerator BeginAutoHeadLook()
		{
			// Polls once per frame. Checking Instance for null first keeps ReadyToGo from being
			// read on a missing motor.
			while(CameraMotor.Instance == null ||  !CameraMotor.Instance.ReadyToGo || GameConfiguration.CameraIsMidSceneTransition || PlayerController.Instance == null)
                yield return null;

            //begin head lookin
            LockPlayer();

			if(!string.IsNullOrEmpty(_playerAnimatorTriggerOnHeadLook))
				PlayerController.Instance.VisualController.SetAnimTrigger(_playerAnimatorTriggerOnHeadLook);
			
			yield return new WaitForSeconds(_delayAfterInputDisableBeforeHeadLookBegins);
            FramingCamera playerCam = CameraManager.Instance.GetFlatScreenCamera();
			// If no flat-screen camera is found, the player stays locked with no animation.
			if(playerCam != null)
                playerCam.BeginAutoHeadLookAnim(this);
		}
	}
}
