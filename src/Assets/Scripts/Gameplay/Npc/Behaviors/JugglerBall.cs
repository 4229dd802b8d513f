using System.Collections.Generic;
using Melbetix.SuperLucky.Gameplay.ProjectileSystem;
using Melbetix.Unity.ProjectileSystem;
using UnityEngine;

namespace Melbetix.SuperLucky.Gameplay.Npc.Behaviors
{
    [RequireComponent(typeof(Rigidbody))]
    public class JugglerBall : MonoBehaviour
    {
        public enum State
        {
            Normal,
            Active,
            Launched,
            None
        }
        
        [SerializeField] private string _launchSound;
        [SerializeField] private string _loopingFollowSound;
        private LoopingEffect _loopEffect;
        
        [SerializeField] private List<StateEnablers> _stateToComponentEnablers = new List<StateEnablers>();
        /// <summary>
        /// Starts as None so the first ChangeStateTo call to a listed state always applies the
        /// enablers.
        /// </summary>
        private State _currentState = State.None;
        
        
        [System.Serializable]
        private class StateEnablers
        {
            public State State;
            public List<GameObject> EnableGameObjects;
        }

        private void OnDestroy()
        {
            // The loop follows this transform, so stop it rather than leave it playing after the
            // ball is gone.
            if (_loopEffect != null)
            {
                _loopEffect.Stop();
            }
        }

        public void LaunchAt(Vector3 targetPosition)
        {
            if (!string.IsNullOrEmpty(_launchSound))
            {
                // Play launch sound.
                Effect.PlayUnattached(_launchSound, transform.position, transform.rotation);    
            }
            if (!string.IsNullOrEmpty(_loopingFollowSound))
            {
                // Play looping follow sound.
                _loopEffect = LoopingEffect.Play(_loopingFollowSound, transform);    
            }
                
            // Launch projectile.
            // Make any physics changes required to behave properly.
            Rigidbody body = GetComponent<Rigidbody>();
            // A kinematic body ignores forces and gravity, so it must be dynamic before the launch
            // sets its flight.
            body.isKinematic = false;
            body.useGravity = true;
            // Find the movement component (if any) and disable it.
            ProjectileMoverCircular mover = HelperFunctions.FindComponent<ProjectileMoverCircular>(transform);
            if (mover != null)
            {
                mover.enabled = false;   
                // Sync the collider position to the visual.
                transform.position = mover.transform.position;
                mover.transform.localPosition = Vector3.zero;
                mover.transform.localRotation = Quaternion.identity;
            }
            // Change state to launched.
            ChangeStateTo(State.Launched);
     
            Projectile projectile = HelperFunctions.FindComponent<Projectile>(transform);
            HelperFunctions.LaunchAndHitExactTime(transform, targetPosition, projectile.DefaultLaunchTimeToTarget);   
            
            // Colliders come on only 0.2 s after launch, so early in flight the ball collides with
            // nothing.
            HelperFunctions.DelayAction(this, () =>
            {
                // This balloon is able to move around, so we want to have collision with the environment.
                HelperFunctions.ToggleAllColliders(transform, true, true);
            }, 0.2f);
        }

        public void ChangeStateTo(State state)
        {
            // Re-entering the current state skips both the enabler pass and the Projectile
            // relocation.
            if (_currentState == state)
            {
                return;
            }
            // Enable/disable components according to state..
            for (int stateIdx = 0; stateIdx < _stateToComponentEnablers.Count; stateIdx++)
            {
                for (int gameObjIdx = 0; gameObjIdx < _stateToComponentEnablers[stateIdx].EnableGameObjects.Count; gameObjIdx++)
                {
                    // Each listed object is active only if its entry matches the new state.
                    // Objects listed under several states end with the result of the last matching
                    // entry.
                    _stateToComponentEnablers[stateIdx].EnableGameObjects[gameObjIdx].SetActive(_stateToComponentEnablers[stateIdx].State == state);
                }
            }
                
            _currentState = state;
            // Remove from root.
            Projectile projectile = GetComponent<Projectile>();
            if ( projectile != null)
            {
                Destroy(projectile);
            }

            // Look for projectile in all child objects, and copy to the root, and ensure it is enabled.
            projectile = HelperFunctions.FindComponent<Projectile>(gameObject);
            if (projectile != null)
            {
                // Send us back to the top... "copy" it and re-enable.
                HelperFunctions.CopyComponent(projectile, gameObject);
                projectile.enabled = true;
            }
        }
    }
}
