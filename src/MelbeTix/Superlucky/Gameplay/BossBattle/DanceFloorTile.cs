/*
 * Drives one boss-floor tile through four separate controls. SetColor records a base colour, Flash
 * shows FlashColor for FlashDuration seconds, and Update then puts the recorded colour back.
 * SetWarning toggles the warning object, and EnableDamageVolume switches the damage volume on.
 * SetDangerous only sets the flag, except that clearing it also hides the volume, so turning
 * danger on does not show the volume by itself.
 */
using UnityEngine;

namespace MelbeTix.Superlucky.Gameplay.BossBattle
{
    // One tile of the dance floor: its colour, a flash, a warning marker and a damage volume when it is dangerous.
    public class DanceFloorTile : MonoBehaviour
    {
        public Renderer TileRenderer;
        public GameObject WarningObject;
        public GameObject DamageVolume;
        public Color FlashColor = Color.white;
        public float FlashDuration = 0.2f;
        private Color _color = Color.white;
        /// <summary>
        /// Counts down the time left in the current flash; at zero or below, no flash is running.
        /// </summary>
        private float _flashRemaining;

        public bool IsDangerous { get; private set; }

        public void SetDangerous(bool dangerous)
        {
            IsDangerous = dangerous;
            if (!dangerous && DamageVolume != null)
                DamageVolume.SetActive(false);
        }

        public void SetColor(Color color)
        {
            _color = color;
            // While a flash is running the new colour is only stored and appears when the flash
            // ends. Example: FlashDuration 0.2, Flash, then SetColor(red) 0.1 s later, and red
            // shows at about 0.2 s.
            if (TileRenderer != null && _flashRemaining <= 0f)
                TileRenderer.material.color = color;
        }

        public void Flash()
        {
            _flashRemaining = FlashDuration;
            if (TileRenderer != null)
                TileRenderer.material.color = FlashColor;
        }

        public void SetWarning(bool warning)
        {
            if (WarningObject != null)
                WarningObject.SetActive(warning);
        }

        public void EnableDamageVolume()
        {
            if (DamageVolume != null)
                DamageVolume.SetActive(true);
        }

        private void Update()
        {
            if (_flashRemaining <= 0f)
                return;
            // Counts down in scaled time, so a paused game also holds the flash.
            _flashRemaining -= Time.deltaTime;
            if (_flashRemaining <= 0f && TileRenderer != null)
                TileRenderer.material.color = _color;
        }
    }
}
