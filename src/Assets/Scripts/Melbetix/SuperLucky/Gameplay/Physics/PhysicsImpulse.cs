/*
 * Pushes a rigidbody: the one on ObjectToImpulse, or this object's own when that is unassigned.
 * Start subscribes FireImpulse to the named shared trigger and, if FireOnEnable is set, gives one
 * push along this transform's forward axis. Each trigger then pushes upward and adds a random
 * spin.
 */
using UnityEngine;
using System;
using Melbetix.SuperLucky.EditorHelpers;
using Melbetix.Unity.Events;

namespace Melbetix.SuperLucky.Gameplay.Physics
{
    public class PhysicsImpulse : MonoBehaviour
    {
        [SharedTrigger(VisualLinkType.Trigger, false), UnityEngine.Serialization.FormerlySerializedAs("impulseTrigger")]
        public string ImpulseTrigger;

        [UnityEngine.Serialization.FormerlySerializedAs("objectToImpulse")]
        public GameObject ObjectToImpulse;
        [UnityEngine.Serialization.FormerlySerializedAs("fireOnEnable")]
        public bool FireOnEnable;

        [Tooltip("Strength of the impulse (units/meters per second)")]
        public float ImpulseStrength = 7.0f;

        void Start()
        {
            SharedTrigger.Listen(this, FireImpulse, ImpulseTrigger);

            // The lookup comes after subscribing, so a missing body here only skips the startup
            // push, and FireImpulse searches again on every trigger.
            Rigidbody body = ObjectToImpulse == null ? GetComponent<Rigidbody>() : ObjectToImpulse.GetComponent<Rigidbody>();
            if (body == null)
            {
                return;
            }

            if (FireOnEnable)
            {
                body.WakeUp();

                body.AddForce(transform.forward * ImpulseStrength, ForceMode.Impulse);
            }
        }

        void FireImpulse()
        {
            Rigidbody body = ObjectToImpulse == null ? GetComponent<Rigidbody>() : ObjectToImpulse.GetComponent<Rigidbody>();
            if (body == null)
            {
                return;
            }

            body.WakeUp();

            body.AddForce(Vector3.up * ImpulseStrength, ForceMode.Impulse);
            
            // Random.onUnitSphere has length 1, so with strength 7 the spin impulse is 7 about a
            // random axis.
            body.AddTorque(UnityEngine.Random.onUnitSphere * ImpulseStrength, ForceMode.Impulse);
        }
    }
}
