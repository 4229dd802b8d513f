/*
 * Shows a number on a text label, then fades only the label's alpha to zero, either at once or
 * over a set duration. ShowFlyoff sets the text, restores full alpha and sets both fade times to
 * -1, which keeps Update idle. EndFlyoff either hides the label at once or records a start and end
 * time. Update then blends the color each frame and ends instantly once the end time is reached.
 * IsShowing stays true until that happens.
 */
using UnityEngine;
using Melbetix.Unity.Debug;
using TMPro;

namespace Melbetix.SuperLucky.Ui
{
    public class UICoinFlyoff : MonoBehaviour
    {
        [SerializeField]
        private TextMeshPro _textLabel;
        [SerializeField]
        private float _fadeDuration;

        /// <summary>
        /// A value of -1 in either fade time means no fade is scheduled, and Update skips the
        /// frame.
        /// </summary>
        private float _startFadeTime;
        private float _endFadeTime;
        private bool _showingFlyoff;

        public bool IsShowing { get { return _showingFlyoff; } }
          
        /// <summary>
        /// Both properties take the label's current color and force alpha to 1 or 0, so the blend
        /// in Update keeps the RGB and changes only alpha.
        /// </summary>
        private Color BaseColor { get { Color baseColor = _textLabel.color; baseColor.a = 1.0f; return baseColor; } }
        private Color EndColor { get { Color baseColor = _textLabel.color; baseColor.a = 0.0f; return baseColor; } }

        void Start()
        {
            if(_textLabel == null)
            {
                DebugMelbetix.LogError("TextLabel must be set and valid on this component");
                Destroy(gameObject);
                return;
            }

            _textLabel.text = string.Empty;
        }

        void Update()
        {
            if (! _showingFlyoff || _startFadeTime < 0 || _endFadeTime < 0)
            {
                return;
            }

            // This check comes before the division below, so a zero _fadeDuration, where end
            // equals start, ends the flyoff instead of dividing by zero.
            if(Time.time >= _endFadeTime)
            {
                EndFlyoff(true);
                return;
            }

            // This is the fraction of the fade that has passed. For a fade started at 10s with a
            // 2s duration, at 11s progress is 0.5, giving alpha 0.5.
            float progress = (Time.time - _startFadeTime) / (_endFadeTime - _startFadeTime);
            _textLabel.color = Color.Lerp(BaseColor, EndColor, progress);
        }
        
        public void ShowFlyoff(int deltaCount)
        {
            _showingFlyoff = true;
            // This cancels any fade in progress, so a new flyoff shown mid-fade stays fully
            // visible until EndFlyoff is called again.
            _startFadeTime = _endFadeTime = -1;
            Color baseColor = _textLabel.color;
            baseColor.a = 1.0f;
            _textLabel.color = baseColor;
            // Appending to an empty string turns the int into text, so 5 shows as "5" and -3 as
            // "-3". No plus sign is added.
            _textLabel.text = string.Empty + deltaCount;
        }

        public void EndFlyoff(bool instant = false)
        {
            // Calls made while nothing is showing are ignored, so a fade can't be restarted after
            // the flyoff has ended.
            if (!_showingFlyoff)
            {
                return;
            }

            if(instant)
            {
                _textLabel.color = EndColor;
                _showingFlyoff = false;
            }
            else
            {
                _startFadeTime = Time.time;
                // The fade is only scheduled here. Update does the blending and makes the final
                // instant EndFlyoff call.
                _endFadeTime = Time.time + _fadeDuration;
            }
        }
    }
}
