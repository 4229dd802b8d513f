/*
 * At start, applies an outline width and colour to the TextMeshPro on the same object, and makes
 * the width thinner for some language codes.
 */
using UnityEngine;
using TMPro;
using System;

namespace Melbetix.SuperLucky.Ui
{
  public class UiSetOutlineColorSizeOnStart : MonoBehaviour {
    TextMeshPro _textMesh;
    [SerializeField]
    private float _outlineWidth = 0.5f;

    [SerializeField]
    private Color _outlineColor;
    void Start () {
      _textMesh = gameObject.GetComponent<TextMeshPro>();
      if ( _textMesh != null ) {
        // Stays empty when no PersistentSettings exists, which leaves the width unchanged.
        string currentLang_Code = string.Empty;
        if (PersistentSettings.Instance != null)
          currentLang_Code = PersistentSettings.Instance.LanguageCodeSetting;

        // "el" matches in any letter case, while "zh-" is a case-sensitive substring. Example: a
        // width of 0.5 becomes 0.125 or 0.25.
        if (String.Equals(currentLang_Code, "el", StringComparison.OrdinalIgnoreCase))
          _outlineWidth /= 4;
        else if (currentLang_Code.Contains("zh-"))
          _outlineWidth /= 2;

        _textMesh.outlineWidth = _outlineWidth;
        _textMesh.outlineColor = _outlineColor;
      }
    }
  }
}
