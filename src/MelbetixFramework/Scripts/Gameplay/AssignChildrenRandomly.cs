/*
 * Moves randomly picked objects from _childrenToAssign under each parent in _parents, once at
 * Start, resetting each one's local position to the parent's origin.
 */
using System.Collections.Generic;
using UnityEngine;

namespace Melbetix.SuperLucky.Gameplay
{
    public class AssignChildrenRandomly : MonoBehaviour
    {
        [SerializeField]
        List<GameObject> _childrenToAssign = new List<GameObject>();

        [SerializeField]
        List<GameObject> _parents = new List<GameObject>();

        private void Start()
        {
            for (int parentIndex = 0; parentIndex < _parents.Count; parentIndex++)
            {
                GameObject child = HelperFunctions.RandomSample(_childrenToAssign);
                GameObject parent = _parents[parentIndex];
                // Removing the pick ensures that no child is given to two parents.
                _childrenToAssign.Remove(child);
                child.transform.parent = parent.transform;
                child.transform.localPosition = Vector3.zero;
            }
        }
    }
}
