/*
 * Tilts a board from the player's raw input while a marble is in play, and turns the marble's
 * sideways offset into a camera offset. Start and OnDestroy are a pair: one adds a draw-behind
 * lock and hides the character shadow, the other removes the lock and restores the shadow. Each
 * frame Update picks a target rotation, either from input or level, and eases toward it. SetMarble
 * must be called before input has any effect, and DisableBoardControl and EnableBoardControl gate
 * it.
 */
using Melbetix.SuperLucky.Gameplay.Minigames.Marble;
using UnityEngine;

namespace Melbetix.SuperLucky.Gameplay.Platforms 
{
  using Minigames.Marble;
  using Player;

  public class BallPlayerBoard : MonoBehaviour
  {
    [SerializeField]
    [Tooltip("The maximum angle the board can be tilted (X/Z).")]
    private float _maxRotationAngle = 15;
    [SerializeField]
    [Tooltip("The speed factor at which the board tilts in a lerp.")]
    private float _lerpSpeed = 2;
    [SerializeField]
    [Tooltip("The speed factor at which the board tilts in a linear rotation.")]
    private float _rotationSpeed = 20;

    [SerializeField]
    [Tooltip("The amount of travel the camera can make to the right and left.  This is for wide boards that don't fit totally on screen.")]
    public float _cameraTravelX;
    [SerializeField]
    [Tooltip("The amount of travel the marble travels to the right and left that influence the camera.  The camera will reach it's maximum travel when the marble moves this far.")]
    public float _marbleTravelX;

    private MarbleController _marble;

    private bool _boardControlEnabled = true;


    /// <summary>
    /// Until a marble is set, Update always eases the board back to level.
    /// </summary>
    public void SetMarble(MarbleController marble)
    {
      _marble = marble;
    }

    void Start()
    {
      PlayerController.Instance.VisualController.DrawBehindDisabler.AddLock(this);
      PlayerController.Instance.VisualController.SetRenderCharacterShadow(false);
    }

    private void OnDestroy()
    {
      PlayerController.Instance.VisualController.DrawBehindDisabler.RemoveLock(this);
      PlayerController.Instance.VisualController.SetRenderCharacterShadow(true);
    }

    public void DisableBoardControl()
    {
      _boardControlEnabled = false;
    }

    public void EnableBoardControl()
    {
      _boardControlEnabled = true;
    }

    /// <summary>
    /// Example: board at x 0, _marbleTravelX 4, _cameraTravelX 2. A marble at x 6 gives 1.5,
    /// clamped to 1, so the result is 2. A marble at x -2 gives -0.5, so the result is -1.
    /// </summary>
    public float GetCameraBalanceForMarblePosition(Vector3 marblePosition)
    {
      if (_cameraTravelX > 0 && _marbleTravelX > 0)
      {
        var diffX = marblePosition.x - transform.position.x;
        var factorX = Mathf.Max(Mathf.Min(diffX / _marbleTravelX, 1), -1);

        return factorX * _cameraTravelX;
      }
      return 0;
    }

    private void Update()
    {
      var toRotation = Quaternion.identity;
      // The board levels out when control is disabled, there is no marble, the marble is not
      // valid, or its body is kinematic.
      if (_boardControlEnabled && _marble != null && _marble.GetIsValid() && !_marble.Body.isKinematic)
      {
        var input = PlayerController.Instance.Input.RawInput;
        // Input x tilts about the forward axis and input y about the right axis, each up to
        // _maxRotationAngle degrees at full input.
        var horizontalRotation = Quaternion.AngleAxis(-input.x * _maxRotationAngle, Vector3.forward);
        var verticalRotation = Quaternion.AngleAxis(input.y * _maxRotationAngle, Vector3.right);

        // Combine the rotations
        toRotation = horizontalRotation * verticalRotation;
      }

      // Lerp closes a fraction of the gap, which makes large changes fast. RotateTowards then adds
      // a constant step so the board reaches the target instead of creeping toward it. At 60 fps
      // with the defaults, that is about 3.3% of the gap plus up to 0.33 degrees each frame.
      var newRotation = Quaternion.Lerp(transform.localRotation, toRotation, _lerpSpeed * Time.deltaTime);
      newRotation = Quaternion.RotateTowards(newRotation, toRotation, _rotationSpeed * Time.deltaTime);
      transform.localRotation = newRotation;
    }

  }
}
