/*
 * Turns a rigidbody between gravity-driven and kinematic through parameterless methods that can be
 * called by name.
 */
using UnityEngine;

namespace Melbetix.SuperLucky.Animators
{
    public class ToggleGravityWithAnimEvent : MonoBehaviour
    {
        /// <summary>
        /// Keeps references serialized under the old field name "rigidbody".
        /// </summary>
        [UnityEngine.Serialization.FormerlySerializedAs("rigidbody")]
        [SerializeField]
        private Rigidbody _rigidBody;

        private void SetGravity(bool gravity)
        {
            if (_rigidBody != null)
            {
                _rigidBody.useGravity = gravity;
                // Kinematic is always the opposite of gravity, so disabling gravity also stops
                // physics from moving the body.
                _rigidBody.isKinematic = !gravity;
            }
        }

        private void EnableGravity()
        {
            SetGravity(true);
        }

        private void DisableGravity()
        {
            SetGravity(false);
        }
    }
}
