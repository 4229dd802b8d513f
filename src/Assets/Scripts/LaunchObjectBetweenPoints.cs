/*
 * Repeatedly launches one rigidbody object along a parabola between listed points. Each enable
 * starts a loop. The loop waits a random LaunchDelay, places the object at a source point and
 * fires it toward the next point, then deactivates it after DeactivateDelay. _currentIndex carries
 * the route across launches.
 */
using System.Collections;
using System.Collections.Generic;
using Melbetix.SuperLucky.Gameplay.Player;
using UnityEngine;

public class LaunchObjectBetweenPoints : MonoBehaviour {
  public GameObject ObjectToLaunch;
  public RangeValue LaunchDelay = new RangeValue(2.0f, 4.0f);

  [SerializeField]
  private List<Transform> _points = new List<Transform>();

  public string LaunchEffect;
  public string AttachEffect;

  public float DeactivateDelay = 3f;
  public float MinimumLaunchSpeed = 20f;
  public bool AlwaysLaunchFromTransform;
  public bool PickRandomNode;

  private int _currentIndex;

  private void Start() {
    // An object that is active itself but not in an active hierarchy is swapped for an
    // instantiated copy parented here, and the copy is what gets launched.
    if (ObjectToLaunch != null && ObjectToLaunch.activeSelf && !ObjectToLaunch.activeInHierarchy) {
      this.ObjectToLaunch = Instantiate(this.ObjectToLaunch, this.transform.position, this.transform.rotation);
      this.ObjectToLaunch.transform.parent = this.transform;
    }
  }

  private IEnumerator DoCycle() {
    // Unity's overloaded comparison ends the loop once this component is destroyed.
    while (this == null == false) {
      yield return new WaitForSeconds(this.LaunchDelay.RandomInRange);
      this.DoLaunch();

      yield return new WaitForSeconds(this.DeactivateDelay);
      if (this.ObjectToLaunch != null) {
        this.ObjectToLaunch.SetActive(false);
      }
    }
  }

  private void OnEnable() {
    StartCoroutine(this.DoCycle());
  }

  private void DoLaunch() {
    if (this.ObjectToLaunch != null
        && this._points.Count > 0
        && this.ObjectToLaunch.GetComponent<Rigidbody>() != null) {
      if (this.PickRandomNode) {
        _currentIndex = Random.Range(0, _points.Count);
      }
      Transform source = _points[_currentIndex];
      if (this.AlwaysLaunchFromTransform) {
        source = this.transform;
      }

      // With points A, B, C and index 0, the launches go A to B, then B to C, then C to A as the
      // index wraps. A random or fixed source still aims at the point after the current index.
      _currentIndex++;
      if (_currentIndex >= _points.Count)
        _currentIndex = 0;

      Transform dest = this._points[this._currentIndex];

      // Calculate launch velocity forcing the object to launch along a parabola
      if (source != null && dest != null) {
        Rigidbody body = this.ObjectToLaunch.GetComponent<Rigidbody>();

        // Move the object to the start location
        this.ObjectToLaunch.transform.position = source.position;
        this.ObjectToLaunch.SetActive(true);

        // The velocity is computed from the object's transform, so the object must be moved to the
        // source first.
        Vector3 launchVelocity = HelperFunctions.CalculateLaunchVelocity(this.ObjectToLaunch.transform, dest.position, true, MinimumLaunchSpeed);

        body.velocity = launchVelocity;
        body.MoveRotation(Quaternion.LookRotation(launchVelocity));

        EffectUtil.PlayEffect(body, this.LaunchEffect, false, false);
        EffectUtil.PlayEffect(body, this.AttachEffect, true, false);
      }
    }
  }
}
