/*
 * Animates a light over a lifetime. Its starting color is multiplied by a gradient, and its
 * starting intensity by the gradient's alpha and optionally a curve. Start records the originals,
 * so each frame recomputes from them instead of compounding.
 */
using UnityEngine;

namespace Melbetix.SuperLucky.Effects
{
    [RequireComponent(typeof(Light))]
    public class LightMultiplyOverLifetime : MonoBehaviour
    {
        #region SERIALIZED
        [SerializeField]
        private float _lifeTime = 1;
        [SerializeField]
        private float _randomTime = 1;
        private Color _originalColor = Color.black;
        [SerializeField]
        private Gradient _colorOverLife;
        [SerializeField]
        private bool _loop;

        [SerializeField]
        private bool _randomizeLife;

        [SerializeField]
        private bool _useCurve = false;
        [SerializeField]
        private AnimationCurve _intensityOverLife;
        #endregion

        /*This script simply multiplies a light source color by a gradient over a specified lifetime.
        */

        private Light _light;
        private float _currentLife = 0;
        private float _originalIntensity;
        void Start()
        {
            // Adds a random extra of 0 to _randomTime seconds before anything reads _lifeTime; for
            // example, 1 + 0.4 gives 1.4.
            if (_randomizeLife) { _lifeTime += Random.Range(0f, _randomTime); }
            _light = GetComponent<Light>();
            _originalIntensity = _light.intensity;
            _originalColor = _light.color;

            UpdateLight();
        }

        void UpdateLight()
        {
            // Looping subtracts one lifetime, so with a lifetime of 2 a value of 2.1 restarts at
            // 0.1. Without looping the ratio clamps to 1, and the light holds the gradient's final
            // color.
            if (_loop && _currentLife > _lifeTime)
            {
                _currentLife -= _lifeTime;
            }

            float _lifeVal = Mathf.Clamp01(_currentLife / _lifeTime);
            Color _gradientColor = _colorOverLife.Evaluate(_lifeVal);

            Color _newColor = _originalColor;
            _newColor.r *= _gradientColor.r;
            _newColor.g *= _gradientColor.g;
            _newColor.b *= _gradientColor.b;

            float _newIntensity = 1;
            if (_useCurve)
            {
                if (_intensityOverLife != null)
                {
                    _newIntensity = _intensityOverLife.Evaluate(_lifeVal);
                }
            }

            _light.color = _newColor;
            // For example, an original intensity of 3, gradient alpha 0.5 and curve value 0.8 give
            // 1.2. With the curve off or unset, that factor is 1.
            _light.intensity = _originalIntensity * _gradientColor.a * _newIntensity;
        }

        void Update()
        {
            _currentLife += Time.deltaTime;

            UpdateLight();
        }
    }
}
