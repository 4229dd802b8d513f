/*
 * Shows the scene's MinigameManager countdown on this object's TextMeshPro every frame, rounded to
 * whole seconds, once both are found at Start.
 */
namespace Melbetix.SuperLucky.Gameplay.Minigames
{
    using TMPro;
    using UnityEngine;

    public class MinigameTimerText : MonoBehaviour
    {
        private MinigameManager _myTimer = null;
        private TextMeshPro _textMeshPro = null;
        void Start()
        {
            _textMeshPro = GetComponent<TMPro.TextMeshPro>();
            _myTimer = FindObjectOfType<MinigameManager>();
        }

        void Update()
        {
            if (_myTimer != null && _textMeshPro != null)
            {
                // Negative time is skipped, so the last non-negative value stays on screen.
                if (_myTimer.TimeRemaining >= 0)
                {
                    _textMeshPro.SetText("Time Remaining: " + Mathf.RoundToInt(_myTimer.TimeRemaining));
                }
            }
        }
    }
}
