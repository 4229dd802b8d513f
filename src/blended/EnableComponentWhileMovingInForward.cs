/*
 * Enables a behaviour while this object moves along its own forward direction and disables it for
 * backward or sideways movement.
 */
using UnityEngine;

public class EnableComponentWhileMovingInForward : MonoBehaviour
{
 [SerializeField]
 private Behaviour _componentToEnable;
 private Vector3 _lastPosition;
 private void Start()
 {
  this._lastPosition = base.transform.position;
 }
 private void Update()
 {
  // Frames without movement leave the component as it was.
  if (this._componentToEnable != null && base.transform.position != this._lastPosition)
  {
   Vector3 movement = base.transform.position - this._lastPosition;
   // A dot product of exactly 0, as with purely sideways motion, counts as not forward.
   this._componentToEnable.enabled = (Vector3.Dot(base.transform.forward, movement) > 0f);
   this._lastPosition = base.transform.position;
  }
 }
}
