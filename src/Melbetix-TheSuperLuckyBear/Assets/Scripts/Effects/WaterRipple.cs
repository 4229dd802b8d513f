/*
 * Each frame, calls ActiveRipples on the WaterRippleRenderer singleton when one exists, otherwise
 * does nothing.
 */
using UnityEngine;

namespace Melbetix.SuperLucky.Effects
{
    public class WaterRipple : MonoBehaviour
    {
        private void Update()
        {
            if (WaterRippleRenderer.Instance != null)
            {
                WaterRippleRenderer.Instance.ActiveRipples();
            }
        }
    }
}
