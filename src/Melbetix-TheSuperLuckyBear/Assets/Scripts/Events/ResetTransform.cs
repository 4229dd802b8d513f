/*
 * Periodically returns this object to a position captured at Start, either the given target's
 * position or its own, and zeroes its Rigidbody velocity.
 */
using UnityEngine;

namespace Melbetix.SuperLucky.Events
{
    public class ResetTransform : MonoBehaviour
    {
        public GameObject locationToReset;
        public float timeBeforeReset;
        private Vector3 resetLocation;
        private float resetTimer;

        // Use this for initialization
        private void Start()
        {
            if (locationToReset != null)
            {
                resetLocation = locationToReset.transform.position;
            }
            else
            {
                resetLocation = transform.position;
            }
        }

        // Update is called once per frame
        private void Update()
        {
            resetTimer += Time.deltaTime;

            // Strictly greater, so with timeBeforeReset 3 the reset fires on the first frame past
            // three seconds, then the timer restarts from zero.
            if (resetTimer > timeBeforeReset)
            {
                transform.position = resetLocation;
                GetComponent<Rigidbody>().velocity = Vector3.zero;
                resetTimer = 0.0f;
            }
        }
    }
}
