/*
 * Every frame, even in the editor, sets the global shader float _BiomGroundLevel to this object's
 * world height.
 */
#nullable disable
using Melbetix.SuperLucky.Gameplay.Player;
using UnityEngine;

#nullable disable
namespace Melbetix.SuperLucky.Effects
{
  /// <summary>
  /// Lets Update run outside Play mode, so shaders follow the object while editing.
  /// </summary>
  [ExecuteInEditMode]
  public class SetShaderGroundLevel : MonoBehaviour
  {
    private void Start()
    {
    }

    private void Update() => Shader.SetGlobalFloat("_BiomGroundLevel", this.transform.position.y);
  }
}
