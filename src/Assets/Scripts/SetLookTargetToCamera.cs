/*
 * Points a LookAtTarget on this object at the main camera, checking once per frame until a main
 * camera exists.
 */
using System.Collections;
using Melbetix.SuperLucky.Camera;
using UnityEngine;

public class SetLookTargetToCamera : MonoBehaviour {
  private LookAtTarget _target;

  private IEnumerator Start() {
    if (this._target == null) {
      this._target = this.GetComponent<LookAtTarget>();
    }

    if (this._target == null) {
      yield break;
    }

    while (UnityEngine.Camera.main == null) {
      yield return new WaitForEndOfFrame();
    }

    this._target.LookTarget = UnityEngine.Camera.main.transform;
  }
}
