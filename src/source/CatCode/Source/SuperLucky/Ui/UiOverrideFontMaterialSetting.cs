/*
 * Overrides the outline width on the shared font material of one text component while this
 * component lives. Start records the material and its current width before writing the new width,
 * and OnDestroy writes the recorded width back. Because the material is shared, every text using
 * it shows the change.
 */
using UnityEngine;
using Melbetix.Unity.Debug;

namespace Melbetix.SuperLucky.Ui
{
  public class UiOverrideFontMaterialSetting : MonoBehaviour
  {
    [SerializeField]
    TMPro.TextMeshProUGUI _textComponentToChange;
    [SerializeField]
    float _newOutlineWidth;

    float _previousOutlineWidth;
    Material _fontSharedMaterial;

    void Start()
    {
      // Returning here leaves _fontSharedMaterial null, so OnDestroy then restores nothing.
      if (_textComponentToChange == null)
      {
        DebugMelbetix.LogError("[UiSetNewSharedFontMaterialInstance] No text component specified.");
        return;
      }

      _previousOutlineWidth = _textComponentToChange.fontSharedMaterial.GetFloat(TMPro.ShaderUtilities.ID_OutlineWidth);
      _fontSharedMaterial = _textComponentToChange.fontSharedMaterial;

      _textComponentToChange.fontSharedMaterial.SetFloat(TMPro.ShaderUtilities.ID_OutlineWidth, _newOutlineWidth);
    }

    void OnDestroy()
    {
      if (_fontSharedMaterial != null)
      {
        _fontSharedMaterial.SetFloat(TMPro.ShaderUtilities.ID_OutlineWidth, _previousOutlineWidth);
      }
    }
  }
}
