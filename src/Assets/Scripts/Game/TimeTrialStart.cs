using Melbetix.SuperLucky.Gameplay.Player;
using UnityEngine;

// SIMPLE - This component gets destroyed once the player moves off the starting line.
//   It shows the current time and starts the timer when the player leaves
//   the starting line.
public class TimeTrialStart : MonoBehaviour
{
  public GameObject Visual;
  
  public float Radius = 2.0f;

  public Melbetix.SuperLucky.Gameplay.Player.PlayerController _player;

  void Start()
  {
    if(Visual == null)
    {
      MeshRenderer renderer = GetComponentInChildren<MeshRenderer>();
      if(renderer != null)
      {
        Visual = renderer.gameObject;
      }
    }
    
    // Requires a SphereCollider on the same object. The collider and the visual both scale with
    // Radius.
    SphereCollider collider = GetComponent<SphereCollider>();
    collider.radius = this.Radius;
    if(Visual != null)
    {
      Visual.transform.localScale = Vector3.one * Radius;
    }
    
    _player = PlayerController.Instance;
  }

  void Update()
  {
    if(_player == null)
    {
      return;
    }
    
    Vector3 offset = this.transform.position - _player.transform.position;
    // Height is ignored, so jumping in place does not start the timer.
    offset.y = 0.0f;
    float sqrDistance = offset.sqrMagnitude;
    // Squared distances are compared, so a radius of 2 triggers at 4.
    if(sqrDistance >= this.Radius * this.Radius)
    {
      string text = UIScoreScreen.FormatTime(TimeTrialModeController.CurrentTime, true);
      TimeTrialFlag.ShowText(text);

      TimeTrialModeController controller = Game.ActiveMode as TimeTrialModeController;
      if(controller != null)
      {
        controller.Unpause();    // Resume counting game time
      }
      
      // Destroying the line makes the unpause happen only once.
      Destroy(this.gameObject);
    }
  }
}
