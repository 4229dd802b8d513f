/*
 * At Start, switches the shader on every TMP_Text on this GameObject to the one chosen by
 * _desiredMode. The shaders are looked up once and cached in a static array that all instances
 * share.
 */
using UnityEngine;
using TMPro;

namespace Melbetix.SuperLucky.Ui.Text
{
    public class TextShaderSwapper : MonoBehaviour
    {
        public enum Mode
        {
            Default = 0,
            Surface = 1,
            Overlay = 2,
        }
        
        [SerializeField]
        public Mode _desiredMode;

        TMP_Text[] _textsToChange = new TMP_Text[0];
        static readonly string[] ShaderPaths = new string[] { "TMPro/Distance Field ZTest", "TMPro/Distance Field (Surface)", "TMPro/Distance Field Overlay" };
        static Shader[] _shaderAssets = new Shader[0];

        void Start()
        {
            if(_shaderAssets.Length == 0)
            {
                _shaderAssets = new Shader[ShaderPaths.Length];
                for (int i = 0; i < ShaderPaths.Length; ++i)
                {
                    _shaderAssets[i] = Shader.Find(ShaderPaths[i]);
                }
            }

            _textsToChange = GetComponents<TMP_Text>();

            for (int i = 0; i < _textsToChange.Length; ++i)
            {
                // The mode's integer value indexes ShaderPaths directly, so the enum order must
                // match the array order.
                _textsToChange[i].fontMaterial.shader = _shaderAssets[(int) _desiredMode];
            }
        }
    }
}
