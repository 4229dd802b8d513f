/*
 * Sets which child objects and layers of a maze wall are active from five inspector flags.
 * ApplyChanges runs in Start and again from OnValidate, so inspector edits show in the editor
 * without entering play mode. Burrowable swaps BottomBeam for BurrowBeam and relayers every child.
 * Damaging shows FruitToppers and hides TopWallCollision. EndCap and StartCap each show or hide
 * their own fruit object. Each flag's two branches are exact opposites, so running ApplyChanges
 * repeatedly always gives the same result. Any unassigned reference is skipped.
 */
using System;
using UnityEngine;
using Random = UnityEngine.Random;

namespace Melbetix.SuperLucky.Gameplay.Obstacles
{
    public class VeggieMazeWall : MonoBehaviour
    {
        [SerializeField]
        public bool Burrowable;

        [SerializeField]
        public bool Damaging;

        [SerializeField]
        public bool EndCap;

        [SerializeField]
        public GameObject FruitToppers;

        [SerializeField]
        public bool StartCap = true;

        [SerializeField]
        public Transform TopWallCollision;

        [SerializeField]
        public GameObject BottomBeam;

        [SerializeField]
        public GameObject BurrowBeam;

        [SerializeField]
        public GameObject EndCapFruit;

        [SerializeField]
        public GameObject StartCapFruit;

        /// <summary>
        /// Called from both Start and OnValidate, so it must not assume play mode. It only toggles
        /// active states and layers, which is why repeated calls are harmless.
        /// </summary>
        private void ApplyChanges()
        {
            if (Burrowable)
            {
                if (BottomBeam != null)
                    BottomBeam.SetActive(false);
                if (BurrowBeam != null)
                    BurrowBeam.SetActive(true);

                // So that bunny can walk walls if burrowed
                HelperFunctions.SetChildObjectLayers(gameObject, 15);
            }
            else
            {
                if (BottomBeam != null)
                    BottomBeam.SetActive(true);
                if (BurrowBeam != null)
                    BurrowBeam.SetActive(false);

                // So that bunny can't walk on standard walls
                HelperFunctions.SetChildObjectLayers(gameObject, 0);
            }

            // Damaging walls turn off the top collision, so the fruit toppers are the only thing
            // left on top of the wall.
            if (Damaging)
            {
                if (FruitToppers != null)
                    FruitToppers.SetActive(true);
                if (TopWallCollision != null)
                    TopWallCollision.gameObject.SetActive(false);
            }
            else
            {
                if (FruitToppers != null)
                    FruitToppers.SetActive(false);
                if (TopWallCollision != null)
                    TopWallCollision.gameObject.SetActive(true);
            }

            // Equivalent to setting EndCapFruit active to EndCap's value whenever it is assigned.
            if (!EndCap)
            {
                if (EndCapFruit != null)
                    EndCapFruit.SetActive(false);
            }
            else if (EndCapFruit != null)
                EndCapFruit.SetActive(true);


            if (!StartCap)
            {
                if (StartCapFruit != null)
                    StartCapFruit.SetActive(false);
            }
            else if (StartCapFruit != null)
                StartCapFruit.SetActive(true);
        }

        private void Start()
        {
            ApplyChanges();
        }

        private void OnDrawGizmos()
        {
            // Static objects are skipped, so only movable walls get the marker.
            if (gameObject.isStatic) return;
            // Draw debug lines

            Gizmos.matrix = transform.localToWorldMatrix;
            Gizmos.color = Color.red;
            Gizmos.DrawLine(Vector3.zero, new Vector3(-8.0f, 0.0f, 0.0f));
        }

        /// <summary>
        /// Keeps the editor view in step with the flags while they are edited.
        /// </summary>
        private void OnValidate()
        {
            ApplyChanges();
        }
    }
}
