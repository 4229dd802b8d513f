/*
 * Moves an object along its forward axis at Speed units per second. Once DelayLerpTime has run
 * out, it can also turn gradually toward a point one unit above the player.
 */
using UnityEngine;
using Melbetix.Unity.ProjectileSystem;
using Melbetix.Unity;
using Melbetix.SuperLucky.Gameplay.Player;

namespace Melbetix.SuperLucky.Gameplay.ProjectileSystem {
    public class ProjectileMoverForward : MonoBehaviour {
        public float Speed = 1f;

        public float DelayLerpTime;
        [Tooltip("How quickly we lerp our forward vector to point towards the player (-1 to disable)")]
        public float FollowPlayerLerpSpeed = -1f;

        void Update() {
            // update delay if applicable
            if (DelayLerpTime > 0) {
                // The delay only counts down; homing starts once it reaches zero or less.
                DelayLerpTime -= Time.deltaTime;
            }

            this.transform.position += this.transform.forward * this.Speed * Time.deltaTime;

            // make the projectile slightly rotate towards the player
            if (DelayLerpTime <= 0 && FollowPlayerLerpSpeed > 0 && PlayerController.Instance != null) {
                // The lerp fraction is FollowPlayerLerpSpeed times the frame time. For example, 2
                // at 60 fps closes about 3 percent of the remaining turn per frame.
                this.transform.rotation = Quaternion.Lerp(this.transform.rotation, Quaternion.LookRotation(PlayerController.Instance.transform.position + Vector3.up - this.transform.position), FollowPlayerLerpSpeed * Time.deltaTime);
            }
        }
    }
}
