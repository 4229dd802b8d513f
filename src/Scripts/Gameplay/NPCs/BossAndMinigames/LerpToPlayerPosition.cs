/*
 * Each frame, places the object between its start position and the player, axis by axis, with each
 * _axisLerp component as that axis's fraction. Example: x = 0.5 puts it halfway along x, 0 keeps
 * the start value and 1 matches the player. Mathf.Lerp clamps, so values outside 0 to 1 act as 0
 * or 1.
 */
using Melbetix.SuperLucky.Camera;
using Melbetix.SuperLucky.Gameplay.Player;

using UnityEngine;

namespace Melbetix.SuperLucky.Gameplay.BossBattle
{
    public class LerpToPlayerPosition : MonoBehaviour
    {
        private Vector3 _initialPosition;

        [SerializeField]
        [Tooltip("How far to move from our initial position towards the player.")]
        private Vector3 _axisLerp = Vector3.one;

        private void Start()
        {
            _initialPosition = transform.position;
        }

        private void Update()
        {
            if (PlayerController.Instance != null)
            {
                // The position is computed from the stored start, not the current position, so it
                // never drifts from frame to frame.
                Vector3 position = _initialPosition;

                Vector3 playerPosition = PlayerController.Instance.transform.position;
                position.x = Mathf.Lerp(position.x, playerPosition.x, _axisLerp.x);
                position.y = Mathf.Lerp(position.y, playerPosition.y, _axisLerp.y);
                position.z = Mathf.Lerp(position.z, playerPosition.z, _axisLerp.z);

                transform.position = position;
            }
        }
    }
}
