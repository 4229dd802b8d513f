/*
 * At start, casts a short ray down on the Default layer. On a hit, it snaps this object onto the
 * surface and parents its top-level hierarchy to the surface. It can also turn the object to face
 * the player's way and tilt it to the ground normal, then activates ObjectToEnable. With no hit,
 * ObjectToEnable is left as it was.
 */
using Melbetix.SuperLucky.Gameplay.Player;
using UnityEngine;

public class EnableObjectIfOnGround : MonoBehaviour
{
 public GameObject ObjectToEnable;
 public bool OrientToPlayer = true;
 public bool MatchGroundNormal = true;
 public const float TraceDistance = 0.1f;
 public const float RestOffset = 0.01f;
 private static int _layerMask;
 private void Start()
 {
  if (this.ObjectToEnable != null)
  {
   // The mask is static and computed on first use, with 0 marking it as not yet set.
   if (EnableObjectIfOnGround._layerMask == 0)
   {
    EnableObjectIfOnGround._layerMask = 1 << LayerMask.NameToLayer("Default");
   }
   RaycastHit hit;
   if (Physics.Raycast(base.transform.position, Vector3.down, out hit, EnableObjectIfOnGround.TraceDistance, EnableObjectIfOnGround._layerMask))
   {
    // The small upward offset keeps the object resting just above the hit point.
    base.transform.position = hit.point + Vector3.up * EnableObjectIfOnGround.RestOffset;
    // Reparenting the whole top-level hierarchy to the hit collider makes it move with that
    // surface.
    HelperFunctions.TopLevelParent(base.transform).parent = hit.collider.transform;
    Vector3 normal = hit.normal;
    if (this.OrientToPlayer && PlayerController.Instance != null)
    {
     base.transform.rotation = PlayerController.Instance.transform.rotation;
    }
    if (this.MatchGroundNormal)
    {
     // 57.29578 converts radians to degrees. On flat ground the normal is (0,1,0), both atan2
     // results are 90 degrees, and both tilts come out as 0.
     float angleAroundRight = Mathf.Atan2(normal.y, -normal.z) * 57.29578f - 90f;
     float angleAroundForward = Mathf.Atan2(normal.y, normal.x) * 57.29578f - 90f;
     base.transform.rotation *= Quaternion.AngleAxis(angleAroundRight, Vector3.right);
     base.transform.rotation *= Quaternion.AngleAxis(angleAroundForward, Vector3.forward);
    }
    this.ObjectToEnable.SetActive(true);
   }
  }
 }
}
