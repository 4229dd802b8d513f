/*
 * Drives full-screen fade overlays found among this object's children, stepping a shared intensity
 * toward 1 (faded out) or 0 (faded in) from a coroutine on unscaled time. FadeOut and FadeIn start
 * that coroutine, optionally stopping one already running. SetFade holds a minimum intensity that
 * the coroutine never shows less than and that keeps overlays on after a fade in. Start must run
 * first, since the overlay array is built there.
 */
using System.Collections;
using UnityEngine;
using Melbetix.Unity.Utility;

namespace Melbetix.SuperLucky.Camera
{
    public class CameraFadeController : MonoBehaviour
    {
        public Material FastFadeMaterial;
        public Material DefaultFadeMaterial;
        public Color FadeColor = Color.black;
        
        private MelbetixScreenOverlay[] _fadeOverlays;
        private CameraMotor.eFadeDirection _fadeDirection;
        /// <summary>
        /// Persists between fades, so a new fade continues from wherever the last one stopped.
        /// </summary>
        private float _currentFadeIntensity;
        private float _minFade;

        public bool IsFading { get; private set; }

        private Coroutine _currentFadeCoroutine;

        private void Start()
        {
            FindFadeOverlays();
        }

        private void FindFadeOverlays()
        {
            // turn off the other non-fade overlays
            var melbetixScreenOverlays = HelperFunctions.FindComponentsInChildren<MelbetixScreenOverlay>(this);
            for (int i = 0; i < melbetixScreenOverlays.Count; i++)
            {
                var otherOverlay = melbetixScreenOverlays[i];
                // Loading-screen overlays are disabled; the list is then filtered down to fade
                // overlays only.
                if (otherOverlay.TypeOfOverlay == MelbetixScreenOverlay.OverlayType.LoadingScreenOverlay)
                {
                    otherOverlay.enabled = false;
                }
            }

            melbetixScreenOverlays.RemoveAll(overlay => overlay.TypeOfOverlay != MelbetixScreenOverlay.OverlayType.FadeOverlay);

            _fadeOverlays = melbetixScreenOverlays.ToArray();
        }
            
        public bool IsFadedOut()
        {
            return _currentFadeIntensity >= 1;
        }

        public void FadeOut(float duration = 0.25f, float delay = 0f, bool overrideCurrentFade = true)
        {
            EventLog.Info("Fading camera out.");
            // If a fade is running and overrideCurrentFade is false, the coroutine reference stays
            // set and this request is ignored. EndFade runs with the old direction, so ending a
            // fade in may disable overlays that UpdateCurrentFadeMaterial turns back on.
            if (_currentFadeCoroutine != null && overrideCurrentFade)
            {
                EndFade();

                StopCoroutine(_currentFadeCoroutine);
                _currentFadeCoroutine = null;
            }
            if (_currentFadeCoroutine == null)
            {
                _fadeDirection = CameraMotor.eFadeDirection.Out;
                _currentFadeCoroutine = StartCoroutine(FadeOverlay(duration, delay));
            }
        }

        public void FadeIn(float duration = 0.25f, float delay = 0f, bool overrideCurrentFade = true)
        {
            EventLog.Info("Fading camera in.");
            if (_currentFadeCoroutine != null && overrideCurrentFade)
            {
                EndFade();

                StopCoroutine(_currentFadeCoroutine);
                _currentFadeCoroutine = null;
            }

            if (_currentFadeCoroutine == null)
            {
                _fadeDirection = CameraMotor.eFadeDirection.In;
                _currentFadeCoroutine = StartCoroutine(FadeOverlay(duration, delay));
            }
        }

        private void UpdateCurrentFadeMaterial(float duration = 0f)
        {
            // Chooses by real-time length: 0.25 at timeScale 1, or 0.5 at timeScale 2, both give
            // 0.25 and the fast material. At timeScale 0 a positive duration divides to infinity,
            // giving the default material.
            var material = duration / Time.timeScale <= 0.3f ? FastFadeMaterial : DefaultFadeMaterial;
            foreach (MelbetixScreenOverlay overlay in _fadeOverlays)
            {
                // Sets the raw intensity, without the _minFade floor the loop applies.
                overlay.OverlayIntensity = _currentFadeIntensity;
                overlay.OverlayColor = FadeColor;
                if (material != null)
                    overlay.OverlayMaterial = material;
                overlay.enabled = true;
            }
        }

        private IEnumerator FadeOverlay(float duration, float delay)
        {
            if (_fadeOverlays == null)
            {
                yield break;
            }

            IsFading = true;

            // make sure all the scripts have been found
            for (int i = 0; i < _fadeOverlays.Length; i++)
            {
                // Unity's null check is true for destroyed overlays, so one destroyed entry
                // triggers a full rescan.
                if (_fadeOverlays[i] == null)
                {
                    FindFadeOverlays();
                    break;
                }
            }
            
            UpdateCurrentFadeMaterial(duration);

            // delay before starting screen
            var startTime = Time.unscaledTime;
            // Unscaled time keeps the delay and the fade running when timeScale is 0.
            while (Time.unscaledTime < (startTime + delay))
            {
                yield return null;
            }

            // Duration 0.25 gives 4 per second, so 0 to 1 takes 0.25 seconds and 0.5 to 1 half
            // that; a zero duration finishes on the first frame.
            float fadeSpeed = 1.0f/duration;
            while (true)
            {
                if (_fadeDirection == CameraMotor.eFadeDirection.In)
                {
                    _currentFadeIntensity = Mathf.Max(0, _currentFadeIntensity - Time.unscaledDeltaTime * fadeSpeed);
                }
                else
                {
                    _currentFadeIntensity = Mathf.Min(1, _currentFadeIntensity + Time.unscaledDeltaTime * fadeSpeed);
                }

                foreach (MelbetixScreenOverlay overlay in _fadeOverlays)
                {
                    overlay.OverlayIntensity = Mathf.Max(_minFade, _currentFadeIntensity);
                    overlay.OverlayColor = FadeColor;
                }

                // The intensity is clamped to exactly 0 or 1, so these tests are reached and
                // IsFadedOut returns true after a fade out.
                if ((_fadeDirection == CameraMotor.eFadeDirection.In && _currentFadeIntensity <= 0) || (_fadeDirection == CameraMotor.eFadeDirection.Out && _currentFadeIntensity >= 1))
                {
                    EndFade();
                    _currentFadeCoroutine = null;
                    yield break;
                }

                yield return null;
            }
        }

        public void EndFade()
        {
            // make sure the screen is off, but don't turn it off if a minimum fade amount has been set
            if (_fadeDirection == CameraMotor.eFadeDirection.In && _minFade == 0)
            {
                // After a fade out, overlays stay enabled and keep the screen covered.
                foreach (MelbetixScreenOverlay overlay in _fadeOverlays)
                {
                    if (overlay != null)
                        overlay.enabled = false;
                }
            }

            IsFading = false;
        }

        public void SetFade(float fadeAmount)
        {
            SetFade(fadeAmount, Color.black);
        }

        public void SetFade(float fadeAmount, Color fadeColor)
        {
            // Stored even during a fade, so a running coroutine applies the new floor on its next
            // frame.
            _minFade = fadeAmount;

            // don't interupt active fades
            if (IsFading)
                return;

            // turn off
            if (fadeAmount <= 0)
            {
                // Leaves _currentFadeIntensity unchanged, so the next FadeIn or FadeOut starts
                // from the coroutine's last value.
                foreach (MelbetixScreenOverlay overlay in _fadeOverlays)
                {
                    if (overlay != null)
                        overlay.enabled = false;
                }
            }
            else
            {
                foreach (MelbetixScreenOverlay overlay in _fadeOverlays)
                {
                    if (overlay != null)
                    {
                        overlay.enabled = true;
                        overlay.OverlayColor = fadeColor;
                        overlay.OverlayIntensity = fadeAmount;
                    }
                }
            }
        }
    }
}
