/*
 * Each LateUpdate, while the transform is flagged as changed, reassigns the TextMeshPro's current
 * text to itself. If no TextMeshPro is assigned, it uses the one on this GameObject. This script
 * never clears hasChanged.
 */
using UnityEngine;
using TMPro;

namespace Melbetix.SuperLucky.Ui
{
    public class SetTextOnTransformChanged : MonoBehaviour
    {
        [SerializeField]
        private TextMeshPro _textMeshPro;

        private void Start()
        {
            if (_textMeshPro == null)
            {
                _textMeshPro = GetComponent<TextMeshPro>();
            }
        }

        private void LateUpdate()
        {
            if (_textMeshPro == null || transform.hasChanged == false)
            {
                return;
            }

            _textMeshPro.text = _textMeshPro.text;
        }
    }
}
