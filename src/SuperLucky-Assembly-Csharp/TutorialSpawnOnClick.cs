/*
 * Spawns a prefab where a camera ray hits a collider on the chosen layers. The trigger can be a
 * left click, a left click while a key is held, or a key press that casts through the screen
 * centre. Update checks the trigger first, then raycasts, then optionally aligns the spawned
 * object to the hit surface.
 */
#nullable disable
using UnityEngine;

#nullable disable
namespace Melbetix.SuperLucky.Effects
{
  using Input = UnityEngine.Input;
  using Camera = UnityEngine.Camera;
  using Physics = UnityEngine.Physics;
  public class SpawnOnClick : MonoBehaviour
  {
    [SerializeField]
    private GameObject _objectToSpawn;
    [SerializeField]
    private LayerMask _raycastLayerMask;
    [SerializeField]
    private bool _useNormalAsRotation;
    [SerializeField]
    private bool _useKeyAndCenterScreen;
    [SerializeField]
    private bool _useKeyAndMouse;
    [SerializeField]
    private KeyCode _keyCode;

    private void Start()
    {
    }

    private void Update()
    {
      bool shouldSpawn = false;
      // Mouse clicks are ignored in centre-screen mode. With _useKeyAndMouse set, the click counts
      // only while _keyCode is held down.
      if (!this._useKeyAndCenterScreen && Input.GetMouseButtonDown(0))
      {
        if (this._useKeyAndMouse)
        {
          if (Input.GetKey(this._keyCode))
            shouldSpawn = true;
        }
        else
          shouldSpawn = true;
      }
      if (this._useKeyAndCenterScreen && Input.GetKeyDown(this._keyCode))
        shouldSpawn = true;
      // Nothing is spawned without a tagged main camera, because every ray below comes from it.
      if (!shouldSpawn || !(bool) (Object) Camera.main)
        return;
      Ray ray = Camera.main.ScreenPointToRay(Input.mousePosition);
      if (this._useKeyAndCenterScreen)
        ray = Camera.main.ScreenPointToRay(new Vector3((float) (Camera.main.pixelWidth / 2), (float) (Camera.main.pixelHeight / 2), 0.0f));
      RaycastHit hitInfo;
      // The ray reaches at most 1000 units and only hits layers in the mask.
      if (!Physics.Raycast(ray, out hitInfo, 1000f, this._raycastLayerMask.value))
        return;
      Vector3 point = hitInfo.point;
      Quaternion rotation = Quaternion.identity;
      if (this._useNormalAsRotation)
      {
        Vector3 normal = hitInfo.normal;
        // The object's forward axis points along the surface normal, and its up axis is the normal
        // crossed with world z. For a floor with normal (0,1,0), that gives up = (1,0,0).
        Vector3 upwards = Vector3.Cross(hitInfo.normal, new Vector3(0.0f, 0.0f, 1f));
        rotation = Quaternion.LookRotation(normal, upwards);
      }
      Object.Instantiate<GameObject>(this._objectToSpawn, point, rotation);
    }
  }
}
