/*
 * Stores a GameObject reference, read through ObjectToSelect and set by SetSelectionTarget. The
 * empty menu path hides it from the Add Component menu.
 */
using UnityEngine;

namespace Melbetix.SuperLucky.Utilities
{
    [AddComponentMenu( "" )]
    [ExecuteInEditMode]
    public class SelectParentInstead : MonoBehaviour
    {
        [SerializeField]
        private GameObject _objectToSelect;

        public GameObject ObjectToSelect { get { return _objectToSelect; } }

        public void SetSelectionTarget( GameObject target )
        {
            _objectToSelect = target;
        }
    }
}
