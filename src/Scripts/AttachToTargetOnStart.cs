/*
 * Parents this object to TargetParent at Start, aligning through an Attachment on itself or a
 * child when one exists.
 */
using UnityEngine;

public class AttachToTargetOnStart : MonoBehaviour {
  public Transform TargetParent;
  public Vector3 LocalOffset;

  private void Start() {
    Attachment attachment = this.GetComponentInChildren<Attachment>();
    if (attachment != null) {
      attachment.Attach(this.TargetParent);
    }
    else {
      this.transform.parent = this.TargetParent;
      this.transform.localPosition = LocalOffset;
      this.transform.localRotation = Quaternion.identity;
    }
  }
}
