/*
 * Reparents the wall segments under this hinge's first child so that they move with it when the
 * Animator plays. The Animator is driven only through the "Clockwise" bool at start and the "Move"
 * trigger on each RotateSegment call.
 */
using Melbetix.SuperLucky.Gameplay.Obstacles;
using Melbetix.Unity.Audio;
using UnityEngine;

namespace Melbetix.SuperLucky.Gameplay.Interactables
{
    public class VeggieMazeWallHinge : MonoBehaviour
    {
        [SerializeField]
        private VeggieMazeWall[] WallSegments;

        [SerializeField]
        private bool StartRotated;
        
        private Animator _myAnimator;

        private void Start()
        {
            _myAnimator = GetComponent<Animator>();
            // Needs at least one child, because Unity's GetChild(0) throws when there are none.
            // Null entries in the array are skipped.
            foreach (VeggieMazeWall wall in WallSegments)
                if (wall != null)
                    wall.transform.parent = transform.GetChild(0);

            // Only sets the bool when StartRotated is ticked, so otherwise the controller's own
            // default for "Clockwise" applies.
            if (StartRotated && _myAnimator != null)
                _myAnimator.SetBool("Clockwise", false);
        }

        public void RotateSegment()
        {
            if (_myAnimator != null)
                _myAnimator.SetTrigger("Move");
        }
    }
}
