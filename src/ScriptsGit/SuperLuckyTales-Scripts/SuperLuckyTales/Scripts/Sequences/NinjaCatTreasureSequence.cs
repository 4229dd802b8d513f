/*
 * Plays a one-shot cutscene: a cat character spawned from a prefab makes a poof, a treasure chest
 * appears and opens, and a reward is revealed. During it the player is locked in place and the
 * main camera rig is pinned to a scene camera's position. OnEnable builds the cat, chest, reward
 * and particle instances once, then deactivates this object. Start waits for the player and camera
 * systems, then runs DoSequence, a fixed timeline of fades and waits. Its steps hand off through
 * animation event callbacks: the cat's event starts DoChestAppearSequence, and the chest
 * animation's event shows the reward.
 */
using System;
using System.Collections;
using Melbetix.SuperLucky.Camera;
using Melbetix.SuperLucky.EditorHelpers;
using Melbetix.SuperLucky.Gameplay.Player;
using Melbetix.Unity.Audio;
using Melbetix.Unity.Debug;
using UnityEngine;

namespace Melbetix.SuperLucky.Sequences
{
    using Camera = UnityEngine.Camera;

    public class NinjaCatTreasureSequence : PlayerControlOverride
    {
        [SerializeField] string _chestOpenTrigger = "Action";
        [SerializeField] string _chestDisappearTrigger = "Reset";
        [SerializeField] string _chestAppearSound = "GentCat_Chest_Open";
        [SerializeField] GameObject _chest;
        /// <summary>
        /// Created in OnEnable from _chest. It stays null when _chest or _chestAnchor is
        /// unassigned, and every later chest step checks for that.
        /// </summary>
        GameObject _chestInstance;
        [SerializeField] Transform _chestAnchor;

        [SerializeField] string _ninjaCatPoofTrigger = "Action";
        [SerializeField] string _ninjaCatChestAppearEvent = "GentCat_TwirlPoof_Magic";
        GameObject _ninjaCat;
        [SerializeField] GameObject _ninjaCatPrefab;
        /// <summary>
        /// Only this object's position and rotation are read, as the spawn pose for the cat
        /// instance.
        /// </summary>
        [SerializeField] [Tooltip("A dummy for help placing this within a scene. Actual cat spawned in this location")] GameObject _ninjaCatVisual;
        /// <summary>
        /// Only the transform position is used: the main camera's parent is moved onto it at
        /// sequence start and every frame in Update.
        /// </summary>
        [SerializeField] [Tooltip("Reposition this camera in scene to change the view during the cinematic")] Camera _ninjaCatCam;
        [SerializeField] GameObject _poofParticlePrefab;
        ParticleSystem _poofParticle;
        [SerializeField] Transform _poofParticleAnchor;

        [SerializeField] [Tooltip("This prefab is the reward Lucky receives from the chest")] GameObject _treasure;
        GameObject _treasureInstance;
        [SerializeField] Transform _treasureAnchor;
        [SerializeField] string _chestTreasureAppearEvent = "spawnTreasure";

        [SerializeField] Collider _interactTrigger;
        [SerializeField] GameObject _enableOnMagic;
        
        [SerializeField] float _sequenceEnterFadeOutTime = 0.25f;
        [SerializeField] float _delayAfterCameraTransitionBeforeAnimation = 0.25f;
        /// <summary>
        /// Seconds from the poof trigger until the cat is hidden. It defaults to 0, so unless set
        /// the cat disappears almost at once.
        /// </summary>
        [SerializeField] float _catTotalAnimTime;
        [SerializeField] float _delayAfterPoofBeforeChestSpawn = 0.1f;
        [SerializeField] float _chestViewTimeAfterOpen;
        [SerializeField] float _sequenceExitFadeOutTime = 0.25f;
        [SerializeField] bool _shouldMoveLucky;
        /// <summary>
        /// Placement marker whose pose the player is snapped to in StartSequence and held at every
        /// frame during the cutscene.
        /// </summary>
        [SerializeField] GameObject _luckyVisual;
        [SerializeField] GameObject _luckyVisualMeshParent;
        Vector3 _luckyOriginalScale;

        Animator _ninjaCatAnimator;
        Animator _chestAnimator;
        AnimationEffects _ninjaCatAnimationEffects;
        AnimationEffects _chestAnimationEffects;
        
        CameraZone _cutSceneZone;
        /// <summary>
        /// True only between StartSequence and EndSequence; it gates the per-frame pinning in
        /// Update.
        /// </summary>
        bool _isCutSceneActive;

        void OnEnable()
        {
            // Guards setup so it runs once, because later enables find _ninjaCat already assigned.
            if (_ninjaCat == null)
            {
                // Set up our ninja cat and chest
                _ninjaCat = Instantiate(_ninjaCatPrefab, _ninjaCatVisual.transform.position, _ninjaCatVisual.transform.rotation, transform.parent);
                _ninjaCatAnimator = _ninjaCat.GetComponentInChildren<Animator>();
                _ninjaCatAnimationEffects = _ninjaCat.GetComponentInChildren<AnimationEffects>();
                // Removes the placement-only mesh; the _luckyVisual transform is still read as the
                // player's pose.
                Destroy(_luckyVisualMeshParent);
                
                if (_chest != null && _chestAnchor != null)
                {
                    // Parented to this object's parent rather than to this object, so the
                    // instances are not switched off with it when it deactivates below.
                    _chestInstance = Instantiate(_chest, _chestAnchor.position, _chestAnchor.rotation, transform.parent);
                    _chestAnimator = _chestInstance.GetComponentInChildren<Animator>();
                    _chestAnimationEffects = _chestInstance.GetComponentInChildren<AnimationEffects>();
                    _chestInstance.SetActive(false);
                }
                
                // set up reward
                if (_treasure != null && _treasureAnchor != null)
                {
                    _treasureInstance = Instantiate(_treasure, _treasureAnchor.position, _treasureAnchor.rotation, transform.parent);
                    _treasureInstance.SetActive(false);
                }

                
                // set up poof particle
                if (_poofParticlePrefab != null && _poofParticleAnchor != null)
                {
                    _poofParticle = Instantiate(_poofParticlePrefab, _poofParticleAnchor.position, _poofParticleAnchor.rotation, transform.parent).GetComponent<ParticleSystem>();
                    _poofParticle.gameObject.SetActive(false);
                }
                
                // finally shut us off
                gameObject.SetActive(false);
            }
        }

        IEnumerator Start()
        {
            // Polls once per frame because the player and camera singletons may not exist yet when
            // this object is activated.
            while (PlayerController.Instance == null)
            {
                yield return null;
            }
           
            while (CameraMotor.Instance == null || !CameraMotor.Instance.ReadyToGo)
            {
                yield return null;
            }
           
            // Expected on this same GameObject; it is the zone pushed onto the camera motor for
            // the cutscene and removed in EndSequence.
            _cutSceneZone = GetComponent<CameraZone>();
            StartCoroutine(DoSequence());
        }

        void StartSequence()
        {
            // Called after the entry fade has covered the screen, so the teleport and camera
            // switch below happen out of view.
            CameraMotor.AddZone(_cutSceneZone);
            _isCutSceneActive = true;

            var player = PlayerController.Instance;
            
            player.AddPositionLock(this);
            
            player.VisualController.UseExternalLookDirection = true;
            // Clears any jump or air state and horizontal velocity before control is taken, so the
            // player does not keep moving under the lock.
            player.ForceStateAndJumpType(PlayerControllerState.Default, PlayerJumpType.None);
            player.SetXZVelocity(Vector3.zero);
            
            TakeControl();
            
            player.transform.position = _luckyVisual.transform.position;
            player.transform.rotation = _luckyVisual.transform.rotation;
            // Set after the rotation copy so the visual faces the marker's forward, since external
            // look direction was enabled above.
            player.VisualController.SetLookDirection(player.transform.forward);
        }

        void EndSequence()
        {
            var player = PlayerController.Instance;
            
            // if we have a chest instance, enable its self destruct if it has one
            if (_chestInstance != null && _chestInstance.GetComponent<SelfDestruct>() != null)
            {
                // The self-destruct is enabled only now, so the chest stays through the hold time
                // and leaves after the cutscene.
                _chestInstance.GetComponent<SelfDestruct>().enabled = true;
                MelbetixAudio.PostEventAt("TreasureChest_Disappear", transform.position);
            }
                
               
            CameraMotor.RemoveZone(_cutSceneZone);
            CameraMotor.Instance.Warp(true, true);
            player.RemovePositionLock(this);

            player.VisualController.UseExternalLookDirection = false;
            ReleaseControl();
            
            player.SetXZVelocity(Vector3.zero);
            // Both current and target velocity are zeroed so the player does not drift once
            // control is released.
            player.SetTargetXZVelocity(Vector3.zero);

            _isCutSceneActive = false;
        }
        
         IEnumerator DoChestAppearSequence()
        {
            // if we have a enable on magic, do here
            if (_enableOnMagic != null)
            {
                _enableOnMagic.SetActive(true);
            }
            
            // set poof particle active
            if (_poofParticle != null)
            {
                _poofParticle.gameObject.SetActive(true);
            }

            // Short gap so the poof particles show before the chest appears; it defaults to 0.1
            // seconds.
            yield return new WaitForSeconds(_delayAfterPoofBeforeChestSpawn);
            if (_chestInstance != null)
            {
                _chestInstance.SetActive(true);
                // The chest's open animation is expected to raise _chestTreasureAppearEvent, which
                // shows the reward through the callback set in DoSequence.
                _chestAnimator.SetTrigger(_chestOpenTrigger);

                if (!string.IsNullOrEmpty(_chestAppearSound))
                {
                    MelbetixAudio.PostEventAt(_chestAppearSound, transform.position);

                }
            }
        }

        void Update()
        {
            if (_isCutSceneActive)
            {
                Camera luckyCamera = Camera.main;
                PlayerController.Instance.transform.position = _luckyVisual.transform.position;
                PlayerController.Instance.transform.rotation = _luckyVisual.transform.rotation;
                // Reapplied every frame to override any other movement of the player and camera
                // rig while the cutscene runs; the main camera must have a parent transform.
                luckyCamera.transform.parent.position = _ninjaCatCam.transform.position;
            }
        }

        IEnumerator DoSequence()
        {
            var player = PlayerController.Instance;
            // Waits for the player's animator so the player visuals are ready before the cutscene
            // takes over.
            while(player.VisualController.Animator == null)
            {
                yield return null;
            }
            
            
            // Disabled before the cutscene so it takes no further contacts; nothing in this class
            // enables it again.
            _interactTrigger.enabled = false;
            CameraMotor.Instance.FadeOut(_sequenceEnterFadeOutTime, 0, true);
            yield return new WaitForSeconds(_sequenceEnterFadeOutTime);
            StartSequence();

            if (_chestAnimationEffects != null)
            {
                // Assignment replaces any earlier callback on the component, and string.Compare
                // returning 0 means the event name must match exactly, including case.
                _chestAnimationEffects.AnimationCallback = eventName =>
                {
                    if (string.Compare(eventName, _chestTreasureAppearEvent) == 0)
                    {
                        if (_treasureInstance != null)
                        {
                            _treasureInstance.SetActive(true);
                        }
                    }
                };
            }
            else
            {
                DebugMelbetix.LogError("Treasure chest is missing AnimationEffects component for callbacks!");
            }

            if (_ninjaCatAnimationEffects != null)
            {
                _ninjaCatAnimationEffects.AnimationCallback = eventName =>
                {
                    if (string.Compare(eventName, _ninjaCatChestAppearEvent) == 0)
                    {
                        // Runs as a separate coroutine so its delay does not hold up the timeline
                        // in DoSequence.
                        StartCoroutine(DoChestAppearSequence());
                    }
                };
            }
            else
            {
                DebugMelbetix.LogError("Ninja Cat is missing AnimationEffects component for callbacks!");
            }


            _ninjaCat.SetActive(true);

                //Setup Camera
            Camera luckyCamera = Camera.main;
            luckyCamera.transform.parent.position = _ninjaCatCam.transform.position;
                
            CameraMotor.Instance.FadeIn(0.25f, 0, true);
            yield return new WaitForSeconds(_delayAfterCameraTransitionBeforeAnimation);

            _ninjaCatAnimator.SetTrigger(_ninjaCatPoofTrigger);
            // With the default 0.25 second fade and delay, and for example _catTotalAnimTime 3 and
            // _chestViewTimeAfterOpen 2, the cutscene lasts 0.25 + 0.25 + 3 + 2 + 0.25 = 5.75
            // seconds from the entry fade to EndSequence.
            yield return new WaitForSeconds(_catTotalAnimTime);
            // Hiding the cat does not stop a DoChestAppearSequence already started, since that
            // coroutine runs on this object.
            _ninjaCat.gameObject.SetActive(false);
            
            // wait for a bit holding on the reward
            yield return new WaitForSeconds(_chestViewTimeAfterOpen);
            
            // fade out
            CameraMotor.Instance.FadeOut(_sequenceExitFadeOutTime, 0, true);
            yield return new WaitForSeconds(_sequenceExitFadeOutTime);
            
            // fade in (again)
            CameraMotor.Instance.FadeIn(0.25f, 0, true);

            // then end sequence
            EndSequence();
        }
    }
}
