using UnityEngine;
using Melbetix.SuperLucky.Gameplay;
using Melbetix.Unity.Events;

namespace Melbetix.Assets.SuperLucky.Gameplay.Interactables
{
	public class MazeGiantCubeSwitch : MonoBehaviour
    {
        // Reference to the rigidbodies that will be flipped
        Rigidbody[] _rigidBodies;
		ClimbingPole[] _poles;
		Animator _myAnimator;

        // Determine which way the animations will play by default
        [SerializeField]
		bool Clockwise = true;

		// Check if the cube has flipped
        bool _moving = true;

        void Start () 
		{ 
			_myAnimator = GetComponent<Animator> ();
            if (_myAnimator != null)
            {
                _myAnimator.SetBool("Clockwise", Clockwise);
            }
            _rigidBodies = GetComponentsInChildren<Rigidbody>();
			_poles = GetComponentsInChildren<ClimbingPole> ();
		}
		
		void AnimEvent() 
		{
            // Toggle
            if (_myAnimator != null)
            {
                if (_moving)
                {
                    SetRigidBodies(RigidbodyConstraints.FreezePosition);
                    SetLadders(false);
                }
                else
                {
                    SetRigidBodies(RigidbodyConstraints.None);
                    SetLadders(true);
                }

                _moving = !_moving;
            }
		}

        // Set the rigidbodies to frozen constraints so we can kinematically animate the object as we flip it
        void SetRigidBodies(RigidbodyConstraints contraint)
        {
            for (int i = 0; i < _rigidBodies.Length; i++)
            {
                Rigidbody rigidbodyCheck = _rigidBodies[i];
                if (rigidbodyCheck != null)
                {
                    _rigidBodies[i].constraints = contraint;
                }
            }
        }

        // The pole in the cube can only be climbed when the cube is in its default state
        void SetLadders(bool status)
        {
            for (int i = 0; i < _poles.Length; i++)
            {
                ClimbingPole poleCheck = _poles[i];
                if (poleCheck != null)
                {
                    poleCheck.enabled = status;
                }
            }
        }
    }
}
