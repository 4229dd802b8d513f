/*
 * In Awake, shifts the local position by Offset and sets a preset world rotation. None leaves the
 * rotation as it is.
 */
using UnityEngine;

public class ApplyOffsetOnStart : MonoBehaviour {
  public enum FaceDirectionType {
    None,
    Up,
    Forward,
    Back,
    Down,
    RandomHorizontal,
    DownAndABitRight
  }
  
  public FaceDirectionType FaceDirection;
  public Vector3 Offset = Vector3.zero;

  private void Awake() {
    this.transform.localPosition += Offset;
    switch (this.FaceDirection) {
      case FaceDirectionType.Up:
        // -90 degrees about X turns the forward axis straight up, and 90 degrees turns it straight
        // down.
        this.transform.rotation = Quaternion.AngleAxis(-90, Vector3.right);
        break;

      case FaceDirectionType.Down:
        this.transform.rotation = Quaternion.AngleAxis(90, Vector3.right);
        break;

      case FaceDirectionType.Forward:
        this.transform.rotation = Quaternion.identity;
        break;

      case FaceDirectionType.Back:
        this.transform.rotation = Quaternion.AngleAxis(180, Vector3.right);
        break;

      case FaceDirectionType.RandomHorizontal:
        this.transform.rotation = Quaternion.AngleAxis(Random.value * 360.0f, Vector3.up);
        break;

      case FaceDirectionType.DownAndABitRight:
        // Tilting 75 degrees about X and then turning 10 degrees about Y leaves forward near
        // (0.04, -0.97, 0.25), which points mostly down and slightly toward +X.
        this.transform.rotation = Quaternion.AngleAxis(10, Vector3.up) * Quaternion.AngleAxis(75, Vector3.right);
        break;
    }
  }
}
