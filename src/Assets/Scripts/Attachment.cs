/*
 * Moves a child so that an anchor inside it lines up with a parent's pose, either by placing it or
 * by also reparenting it.
 */
using UnityEngine;

public class Attachment : MonoBehaviour {
  public Transform ParentToAttach;

  public static void PositionAsIfAttached(Transform child, Transform anchor, Transform parent) {
    if (child == null || anchor == null || parent == null) {
      return;
    }
    Quaternion inverse = Quaternion.Inverse(anchor.rotation) * child.rotation;
    child.rotation = parent.rotation * inverse;
    // When the anchor moves with the child, the rotation above has already moved it, so this shift
    // lands the anchor on the parent's position.
    child.position = parent.position + child.position - anchor.position;
  }

  public static void Attach(Transform child, Transform anchor, Transform parent) {
    if (anchor == null || parent == null) {
      return;
    }
    if (child == null) {
      // With no child given, the anchor's own parent is the object that moves.
      child = anchor.parent;
    }
    if (child == null) {
      return;
    }

    Quaternion inverse = Quaternion.Inverse(anchor.rotation) * child.rotation;
    child.parent = parent;
    child.localRotation = inverse;
    child.position = parent.position + child.position - anchor.position;
  }

  public void Attach(Transform other) {
    if (other != null) {
      Attach(this.ParentToAttach, this.transform, other);
    }
  }

  public void PositionAsIfAttached(Transform other) {
    PositionAsIfAttached(this.ParentToAttach, this.transform, other);
  }
}
