/*
 * Forces this object's camera to AspectRatio at Start when ApplyAspectRatio is set; calling Apply
 * runs it again.
 */
using UnityEngine;

public class ApplyCameraSettings : MonoBehaviour {
  public bool ApplyAspectRatio;
  public float AspectRatio = 1.0f;

  public void Apply() {
    if (this.GetComponent<Camera>() != null && this.ApplyAspectRatio) {
      this.GetComponent<Camera>().aspect = AspectRatio;
    }
  }

  private void Start() {
    this.Apply();
  }
}
