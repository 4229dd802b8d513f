/*
 * Keeps its child balls still until the shared trigger named in BallTrigger fires. OnBallTrigger
 * then turns on physics for each direct child. Optionally it kicks the child along this object's
 * forward with a random spin and attaches a SelfDestruct that scales it out after
 * delayBeforeCleanup seconds.
 */
using Melbetix.SuperLucky.EditorHelpers;
using Melbetix.Unity.Events;
using UnityEngine;

namespace Melbetix.SuperLucky.Gameplay.Physics
{
    public class BallTarget : MonoBehaviour
    {
        [Melbetix.SuperLucky.EditorHelpers.SharedTrigger(VisualLinkType.Trigger, false)]
        public string BallTrigger;

        public float impulseStrength = 7;
        public bool fireImpulse = true;
        public bool shouldCleanup = true;
        public float delayBeforeCleanup = 1.5f;

        private void Start()
        {
            Melbetix.Unity.Events.SharedTrigger.Listen(this, OnBallTrigger, BallTrigger, -1f);
        }

        private void Update()
        {
         
        }

        private void OnBallTrigger()
        {
            // Iterating a Transform visits only direct children, and each one is expected to have
            // a Rigidbody.
            foreach (Transform ball in transform)
            {
                var rb = ball.GetComponent<Rigidbody>();
                rb.isKinematic = false;
                rb.detectCollisions = true;
                rb.useGravity = true;
                rb.WakeUp();

                if (fireImpulse)
                {
                    rb.AddForce(transform.forward*impulseStrength, ForceMode.Impulse);
                    // The spin axis is random, but its strength always equals impulseStrength.
                    rb.AddTorque(Random.onUnitSphere*impulseStrength, ForceMode.Impulse);
                }

                if (shouldCleanup)
                {
                    var cleaner = ball.gameObject.AddComponent<SelfDestruct>();
                    cleaner.Delay = delayBeforeCleanup;
                    cleaner.ScaleOut = true;
                }
            }
        }
    }
}
