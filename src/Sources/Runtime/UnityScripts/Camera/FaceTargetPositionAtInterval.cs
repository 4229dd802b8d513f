/*
 * Makes a set of transforms look at the main camera or the player, with a small random jitter. A
 * coroutine started in Start waits for a main camera, then re-rolls a unit-length offset at random
 * intervals between MinDuration and MaxDuration. LateUpdate aims every listed transform at the
 * target position plus that offset, using this object's up as the up hint.
 */
using System.Collections;
using System.Collections.Generic;
using Melbetix.SuperLucky.Camera;
using Melbetix.SuperLucky.Gameplay.Player;
using UnityEngine;

public class FaceTargetPositionAtInterval : MonoBehaviour
{
    public enum LookTargetType
    {
        Camera, 
        Player,
    }

    public LookTargetType LookTarget;

    [SerializeField] private List<Transform> _transforms = new List<Transform>();

    private Vector3 _facePositionOffset;

    public float MinDuration = 0.1f;
    public float MaxDuration = 0.5f;


    public Vector3 GetLookTargetPosition()
    {
        switch (LookTarget)
        {
            case LookTargetType.Player:
                // A missing target yields the world origin, so the transforms then look at a point
                // near the origin.
                return PlayerController.Instance != null ? PlayerController.Instance.transform.position : Vector3.zero;
            case LookTargetType.Camera:
            default:
                return Camera.main != null ? Camera.main.transform.position : Vector3.zero;
        }
    }

    private IEnumerator UpdateFacePosition()
    {
        while (Camera.main == null)
        {
            yield return null;
        }

        while (gameObject != null)
        {
            // The offset is re-rolled only while a main camera exists, even when the player is the
            // look target.
            if (Camera.main != null)
            {
                _facePositionOffset = Random.onUnitSphere;
            }

            yield return new WaitForSeconds(Random.Range(MinDuration, MaxDuration));
        }
    }

    private void Start()
    {
        StartCoroutine(UpdateFacePosition());
    }

    private void LateUpdate()
    {
        Vector3 lookPosition = GetLookTargetPosition() + _facePositionOffset;

        for (int i = 0; i < _transforms.Count; i++)
        {
            Transform tr = _transforms[i];
            tr.rotation = Quaternion.LookRotation(lookPosition - tr.position, transform.up);
        }
    }
}
