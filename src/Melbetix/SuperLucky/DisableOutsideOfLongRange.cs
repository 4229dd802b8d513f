using UnityEngine;

namespace Melbetix.SuperLucky
{
    /// <summary>
    /// Turns the children of its object off while the main camera is farther away than Range, and on again
    /// when it comes back; other visibility components read Disabled before turning the object on.
    /// </summary>
    public class DisableOutsideOfLongRange : MonoBehaviour
    {
        public float Range = 150f;

        public bool Disabled { get; private set; }

        private void Update()
        {
            UnityEngine.Camera cam = UnityEngine.Camera.main;
            if (cam == null)
                return;
            bool outside = (cam.transform.position - transform.position).sqrMagnitude > Range * Range;
            if (outside == Disabled)
                return;
            Disabled = outside;
            foreach (Transform child in transform)
                child.gameObject.SetActive(!outside);
        }

        private void OnDisable()
        {
            if (!Disabled)
                return;
            Disabled = false;
            foreach (Transform child in transform)
                child.gameObject.SetActive(true);
        }
    }
}
