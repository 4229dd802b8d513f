/*
 * Moves one child object around a ring of anchor objects, together with an Animator on the same
 * object. After StartDelay, DelayedAnimation sets the Animator's speed and its RotateAnchor,
 * DoubleTime and Direction parameters. In Reverse mode it also moves the child from the first
 * anchor to the last. ParentToNextAnchor and ParentToNextAnchorReverse each move the current
 * anchor's first child one step along the ring, wrapping at the ends, and each does nothing unless
 * Reverse matches its direction. Start_HoldForUpTime waits UpTime and then fires the Animator's
 * Action trigger.
 */
using System.Collections;
using Melbetix.Unity.Audio;
using UnityEngine;

namespace Melbetix.Assets.SuperLucky.Gameplay.Platforms {

  public class CubeRoller : MonoBehaviour {

    [Tooltip("This is the list of game objects that the rotator anchors to. Order is important!")]
    [SerializeField] private GameObject[] Anchors;

    [SerializeField] private float StartDelay;
    [SerializeField] private float Speed = 1f;
    [SerializeField] private float UpTime;

    private Animator _myAnimator;

    [SerializeField] private bool Reverse;
    [Tooltip("Whether the anchor block should rotate around the Z-axis or not.")]
    [SerializeField] private bool RotateAnchor;
    [Tooltip("Only used if 'Rotate Achor' is set to true.")]
    [SerializeField] private bool AnchorDoubleTime;
    /// <summary>
    /// Index into Anchors of the anchor that now holds the moving child. It starts at 0, or at the
    /// last index once reverse mode is set up.
    /// </summary>
    private int _currentIndex;

    private void Start() {
      StartCoroutine(DelayedAnimation());
    }

    /// <summary>
    /// Forward step: with 3 anchors and _currentIndex 2, newIndex 3 wraps to 0, so the child of
    /// Anchors[2] is reparented to Anchors[0]. Does nothing while Reverse is set.
    /// </summary>
    private void ParentToNextAnchor() {
      if(Reverse == false) {
        var newIndex = _currentIndex + 1;
        if(newIndex > Anchors.Length - 1) {
          newIndex = 0;
        }
        var currentChild = Anchors[_currentIndex].transform.GetChild(0);
        if(currentChild != null) {
          currentChild.parent = Anchors[newIndex].transform;
          _currentIndex = newIndex;
        }
      }
    }

    /// <summary>
    /// Backward step: from index 0, newIndex -1 wraps to Anchors.Length - 1.
    /// </summary>
    private void ParentToNextAnchorReverse() {
      if(Reverse) {
        var newIndex = _currentIndex - 1;
        if(newIndex < 0) {
          newIndex = Anchors.Length - 1;
        }
        var currentChild = Anchors[_currentIndex].transform.GetChild(0);
        if(currentChild != null) {
          currentChild.parent = Anchors[newIndex].transform;
          _currentIndex = newIndex;
        }
      }
    }

    /// <summary>
    /// The Animator is only fetched after the delay, so HoldForUpTime sees null before then and
    /// fires no trigger.
    /// </summary>
    private IEnumerator DelayedAnimation() {
      yield return new WaitForSeconds(StartDelay);
      _myAnimator = GetComponent<Animator>();
      if(_myAnimator != null) {
        _myAnimator.speed = Speed;
        _myAnimator.SetBool("RotateAnchor", RotateAnchor);
        _myAnimator.SetBool("DoubleTime", AnchorDoubleTime);
        _myAnimator.SetFloat("Direction", 1);
        if(Reverse) {
          _myAnimator.SetFloat("Direction", -1);
          // Reverse starts at the last anchor and moves the object under Anchors[0] there, so that
          // the reverse steps walk down from it.
          _currentIndex = Anchors.Length - 1;
          Anchors[0].transform.GetChild(0).transform.parent = Anchors[_currentIndex].transform;
        }
      }
    }

    /// <summary>
    /// Each call starts its own coroutine, so two calls fire Action twice.
    /// </summary>
    private void Start_HoldForUpTime() {
      StartCoroutine(HoldForUpTime());
    }

    private IEnumerator HoldForUpTime() {
      yield return new WaitForSeconds(UpTime);
      if(_myAnimator != null) {
        _myAnimator.SetTrigger("Action");
      }
    }

    private void OnDrawGizmos() {
      Gizmos.color = Color.green;
      // Both radii scale with the x scale only; at scale 1 the circles are 12 and 9 units.
      HelperFunctions.DrawGizmoWireCircle(transform.position, transform.localScale.x * 12);
      Gizmos.color = Color.yellow;
      HelperFunctions.DrawGizmoWireCircle(transform.position, transform.localScale.x * 9);
    }

  }

}
