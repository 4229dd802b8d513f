/*
 * Makes the player's character squint and look at this object while the object faces the player's
 * head. Start waits frame by frame until the player exists, then caches its head-look and visual
 * controllers. Update does nothing until both are found and player input is enabled. Each frame it
 * then sets or clears the forced look target and the Squint animator flag, and turns a standing
 * player slightly toward the object.
 */
using UnityEngine;
using System.Collections;

using Melbetix.SuperLucky.Gameplay.Player;

public class MakePlayerSquintOnLook : MonoBehaviour
{
    public float LookAngle = 30;
    public float DurationToKeepSquint = 1.0f;
    private float _lastSquint = -100;

    private PlayerHeadLookController _headLookController;
    private PlayerVisualController _playerVisualController;
    private bool _setTarget;

    private IEnumerator Start()
    {
        while (PlayerController.Instance == null)
        {
            yield return new WaitForEndOfFrame();
        }   
        _headLookController = PlayerController.Instance.GetComponent<PlayerHeadLookController>();
        _playerVisualController = PlayerController.Instance.GetComponent<PlayerVisualController>();
    }

    /// <summary>
    /// Clears the flag so the player does not stay squinting after this object is turned off.
    /// </summary>
    void OnDisable()
    {
        if (_playerVisualController != null)
        {
            _playerVisualController.SetAnimBool("Squint", false);
        }
    }

    // Update is called once per frame
    void Update()
    {
        if (_headLookController != null && 
            _playerVisualController != null && 
            _playerVisualController.Controller.Input.InputEnabled)
        {
            bool canLook = Time.time < (_lastSquint + DurationToKeepSquint);
            
            Vector3 headPosition = _headLookController.HeadTransformForward.position;
            
            Quaternion targetRot = Quaternion.LookRotation(headPosition - transform.position);
            
            // Measures the angle between this object's facing and the direction from it to the
            // head. An angle under LookAngle means the object points at the player.
            if (Quaternion.Angle(targetRot, transform.rotation) < LookAngle)
            {
                canLook = true;
                _lastSquint = Time.time;
            }
            else
            {
                canLook = false;
                _lastSquint = -DurationToKeepSquint;
            }
            
            if (canLook)
            {
                _setTarget = true;
                _headLookController.ForcedLookTarget = transform;

                // Detect if player is standing still
                if (_playerVisualController.Controller.LocalVelocity.sqrMagnitude < 0.1f)
                {
                    // A tiny flat vector of length 0.01 toward the object sets only the facing
                    // direction, not a movement.
                    if (_playerVisualController.Controller.Input.WorldSpaceInput.sqrMagnitude < 0.01f)
                    {
                        Vector3 squintPos = (transform.position - _playerVisualController.transform.position);
                        squintPos.y = 0;
                        squintPos.Normalize();
                        squintPos *= 0.01f;
                        _playerVisualController.SetLookForwardLerpTarget(squintPos);
                    }
                }
            }
            else if (_setTarget)
            {
                // The forced target is cleared only after this component has set it, not on every
                // frame out of view.
                _setTarget = false;
                _headLookController.ForcedLookTarget = null;
            }

            _playerVisualController.SetAnimBool("Squint", canLook);
        }
    }
}
