/*
 * Animates the object's local rotation, position and scale away from its starting pose by sampling
 * three curves at the normalized lifetime t. Without looping, t clamps at 1 and the final pose
 * holds. With looping, the elapsed time wraps back by one lifetime.
 */
using UnityEngine;

namespace Melbetix.SuperLucky.Effects
{
    /// <summary>
    /// Animates the effects of a Gold Coin when picked up
    /// </summary>
    public class CoinCollectAnimate : MonoBehaviour
    {
        #region Fields & Properties

        [SerializeField] AnimationCurve _rotateAnim;
        [SerializeField] AnimationCurve _moveAnim;
        [SerializeField] AnimationCurve _scaleAnim;

        [SerializeField] float _lifeTime = 1.0f;
        [SerializeField] Vector3 _rotateAmount = Vector3.zero;
        [SerializeField] Vector3 _moveVector = Vector3.zero;
        [SerializeField] float _scaleAmount = 1.0f;
        
        [SerializeField] bool _loop = false;

        float _currentLife;
        Quaternion _initialRotation;
        Vector3 _initialPosition;
        Vector3 _initialScale;
        
        #endregion

        #region Lifecycle
        /// <summary>
        /// The starting pose is captured once, so every offset is relative to where the object sat
        /// when Start ran.
        /// </summary>
        private void Start()
        {
            _initialRotation = transform.localRotation;
            _initialPosition = transform.localPosition;
            _initialScale = transform.localScale;
        }

        private void Update()
        {
            _currentLife += Time.deltaTime;

            if( _loop && _currentLife > _lifeTime)
            {
                _currentLife -= _lifeTime;
            }

            // t runs from 0 to 1 over the lifetime. Rotate amount counts whole turns, so (0, 2, 0)
            // at a curve value of 0.5 gives 360° about y.
            float t = Mathf.Clamp01(_currentLife / _lifeTime);

            // calculate the animate values
            Vector3 rotation = _rotateAmount * 360.0f * _rotateAnim.Evaluate(t);
            Vector3 position = _moveVector * _moveAnim.Evaluate(t);
            // Scale multiplies the starting scale, so a curve value of 0 shrinks the object to
            // nothing.
            Vector3 scale = _initialScale * _scaleAmount * _scaleAnim.Evaluate(t);

            // set the animated things
            transform.localRotation = Quaternion.Euler(rotation) * _initialRotation;
            transform.localPosition = _initialPosition + position;
            transform.localScale = scale;
        }
        #endregion
    }
}
