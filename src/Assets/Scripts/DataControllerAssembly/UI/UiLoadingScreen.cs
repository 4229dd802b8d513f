/*
 * Shows a loading overlay that persists across scene loads and has one registered instance. Show
 * activates it, resets the spinner and picks a picture: a rare lucky sprite if its roll passes, or
 * else a random palette sprite. It then fades the overlay from opaque to clear.
 * HandleSceneActivating fades back to opaque, or fades the picture to full alpha when there is no
 * overlay, and then calls onComplete. HandleSceneFinishedLoading hides the object. Rotation and
 * fades use unscaled time, so they keep moving while the game's time scale is zero.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.UI;
using Melbetix.Unity.Debug;

namespace Melbetix.SuperLucky.Ui
{
    using Game = global::Game;
    // There will only ever be one.
    public class UiLoadingScreen : MonoBehaviour
    {
        [SerializeField]
        UnityEngine.UI.Image _image = null;

        [SerializeField]
        UnityEngine.UI.Image _spinningImage = null;

        [SerializeField]
        List<Sprite> _spritesPalette = new List<Sprite>();

        [SerializeField]
        Image _fadeOverlay = null;

        [SerializeField]
        float _introFadeDuration = 1.0f;

        [SerializeField]
        float _outroFadeDuration = 1.0f;

        /// <summary>
        /// Only objects flagged here compete for Instance, persist across loads and start hidden.
        /// </summary>
        [SerializeField]
        bool _isInstance = false;

        [SerializeField]
        float _imageRotationDegreesPerSecond = 15.0f;

        [SerializeField]
        float _imageRotationMaxDegrees = 45.0f;

        [SerializeField]
        Sprite _randomlyLuckySprite;

        [SerializeField]
        float _randomlyLuckyChance = -1.0f;

        public static UiLoadingScreen Instance { get; private set; }

        /// <summary>
        /// The z-only rotation range from the configured maximum; 45 gives (0,0,-45) and (0,0,45).
        /// </summary>
        public Vector3 ImageRotationMin { get { return Vector3.forward * -_imageRotationMaxDegrees; } } 
        public Vector3 ImageRotationMax { get { return Vector3.forward *  _imageRotationMaxDegrees; } }

        /// <summary>
        /// Left at its default, Clockwise (0), which turns along negative z.
        /// </summary>
        eImageRotationState _imageRotationState;

        Vector3 _updateImageRotationEular;

        Coroutine _showCoroutine = null;

        private void Awake()
        {
            // The first flagged object wins; later ones log an error and unflag themselves.
            if (_isInstance)
            {
                if (Instance != null)
                {
                    _isInstance = false;

                    DebugMelbetix.LogErrorFormat("Ignoring duplicate UiLoadingScreen instance '{0}', we're already using '{1}'", name, Instance.name);
                }
                else
                {
                    Instance = this;
                }
            }
        }

        void Start()
        {
            if (_isInstance)
            {
                DontDestroyOnLoad(gameObject);

                gameObject.SetActive(false);
            }

            // Runs for every loading screen, flagged or not.
            Game.EnsureSetup();
        }

        void Update()
        {
            UpdateImageRotation();
        }

        void UpdateImageRotation()
        {
            if (_image == null || _spinningImage == null)
            {
                return;
            }

            // At 15 degrees per second and a 0.02 s frame, the angle moves 0.3 degrees per frame,
            // negative when clockwise; the sum is never wrapped.
            Vector3 dir = (_imageRotationState == eImageRotationState.Clockwise) ? (Vector3.forward * -1.0f) : (Vector3.forward * 1.0f);
            Vector3 delta = dir * _imageRotationDegreesPerSecond * Time.unscaledDeltaTime;

            _updateImageRotationEular += delta;

            _spinningImage.rectTransform.rotation = Quaternion.Euler(_updateImageRotationEular);
        }

        void ResetImageRotation()
        {
            if (_spinningImage == null)
            {
                return;
            }

            _updateImageRotationEular = Vector3.zero;
            _spinningImage.rectTransform.rotation = Quaternion.Euler(_updateImageRotationEular);
        }

        public IEnumerator Show()
        {
            gameObject.SetActive(true);

            if (_showCoroutine != null)
            {
                StopCoroutine(_showCoroutine);
            }

            // Yields the nested routine, so the caller resumes only after the intro fade ends.
            yield return ShowRoutine();
        }

        public IEnumerator HandleSceneActivating(Action onComplete = null)
        {
            gameObject.SetActive(true);

            yield return FadeRoutine(onComplete);
        }

        public void HandleSceneFinishedLoading(Action onComplete = null)
        {
            // Deactivating also stops Update, so the spinner stops turning.
            gameObject.SetActive(false);
        }

        void SelectRandomSprite()
        {
            if (_image == null)
            {
                return;
            }

            if (_spritesPalette == null || _spritesPalette.Count == 0)
            {
                return;
            }

            // The upper bound is exclusive: with 3 sprites, id is 0, 1 or 2.
            int id = UnityEngine.Random.Range(0, _spritesPalette.Count);

            Sprite sprite = _spritesPalette[id];

            // A null palette entry leaves the previous sprite in place.
            if (sprite == null)
            {
                return;
            }

            _image.sprite = sprite;
        }

        bool SelectRandomlyLuckySprite()
        {
            if (_image == null)
            {
                return false;
            }

            if (_randomlyLuckySprite == null)
            {
                return false;
            }

            // A chance of zero or less, such as the default -1, turns the lucky sprite off.
            if (_randomlyLuckyChance <= 0.0f)
            {
                return false;
            }

            // Random.value lies in [0,1]; with a chance of 0.1, rolls up to 0.1 win, about one
            // load in ten, and a chance of 1 or more always wins.
            float roll = UnityEngine.Random.value;

            if (roll > _randomlyLuckyChance)
            {
                return false;
            }

            _image.sprite = _randomlyLuckySprite;
            return true;
        }

        IEnumerator ShowRoutine()
        {
            ResetImageRotation();

            // The lucky sprite is tried first, and the palette is used only when it is not chosen.
            if (!SelectRandomlyLuckySprite())
            {
                SelectRandomSprite();
            }

            if (_fadeOverlay != null)
            {
                // The overlay goes from alpha 1 to 0, revealing the picture underneath.
                yield return FadeSprite(_fadeOverlay, 1.0f, 0.0f, _introFadeDuration);
            }
        }

        IEnumerator FadeRoutine(Action onComplete = null)
        {
            if (_showCoroutine != null)
            {
                StopCoroutine(_showCoroutine);
                _showCoroutine = null;
            }

            // The overlay is preferred; without it the picture fades from its current alpha up to
            // 1.
            if (_fadeOverlay != null)
            {
                yield return FadeSprite(_fadeOverlay, 0.0f, 1.0f, _outroFadeDuration);
            }
            else if (_image != null)
            {
                yield return FadeSpriteOut(_image, _outroFadeDuration);
            }

            if (onComplete != null)
            {
                onComplete();
            }
        }

        IEnumerator FadeSpriteOut(Image image, float duration)
        {
            yield return FadeSprite(image, GetSpriteOpacity(image), 1.0f, duration);
        }

        /// <summary>
        /// Interpolates by elapsed unscaled time; with duration 1, alpha is a quarter of the way
        /// from 'from' to 'to' after 0.25 s.
        /// </summary>
        static IEnumerator FadeSprite(Image image, float from, float to, float duration)
        {
            float startTime = Time.unscaledTime;
            float endTime = startTime + duration;

            // If duration is zero or negative, the loop never runs and nothing is divided by it.
            while (Time.unscaledTime < endTime)
            {
                float currentRatio = (Time.unscaledTime - startTime) / duration;
                float opacity = Mathf.Lerp(from, to, currentRatio);

                SetSpriteOpacity(image, opacity);

                yield return null;
            }

            // The loop exits before the ratio reaches 1, so the final value is set explicitly.
            SetSpriteOpacity(image, to);
        }

        static float GetSpriteOpacity(Image image)
        {
            // A null image reads as fully transparent.
            return (image != null) ? image.color.a : 0.0f;
        }

        static void SetSpriteOpacity(Image image, float ratio)
        {
            if (image == null)
                return;

            Color c = image.color;

            c.a = ratio;

            image.color = c;
        }

        enum eImageRotationState
        {
            Clockwise = 0,
            CounterClockwise = 1
        }
    }
}
