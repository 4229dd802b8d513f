/*
 * Switches a list of GameObjects on while at least one object carrying the configured component
 * type is inside this object's trigger, and switches them off once none remain. OnTriggerEnter
 * records qualifying objects and raises _shouldActivate. OnTriggerExit drops them and lowers the
 * flag when the list empties. Update applies the change and also prunes destroyed entries, so an
 * object destroyed inside the trigger, with no exit callback, still lets the list empty.
 */
using UnityEngine;
using System.Collections.Generic;
using Melbetix.Unity;

namespace Melbetix.SuperLucky.Gameplay.Context
{
    public class ActivateObjectWhileProximity : MonoBehaviour
    {
        /// <summary>
        /// Records whether the targets are currently on, so SetActive runs only when the state
        /// changes rather than every frame.
        /// </summary>
        bool _isActivated;
        bool _shouldActivate;

        [Tooltip("When an object that contains this type enters the trigger, the list of objects will be activated")]
        [SerializeField]
        System.Type _typeThatCausesActivation = typeof(NPCElement);

        List<GameObject> _objectsInRange = new List<GameObject>();
        [SerializeField]
        List<GameObject> _objectsToActivate = new List<GameObject>();


        void Update()
        {
            for (int i = 0; i < _objectsInRange.Count; i++)
            {
                GameObject obj = _objectsInRange[i];

                if (obj == null)
                {
                    _objectsInRange.RemoveAt(i);
                }
            }

            if (_objectsInRange.Count == 0)
            {
                _shouldActivate = false;
            }


            // Acts only when the wanted state and the applied state differ. Example: an NPC
            // enters, so _shouldActivate becomes true and this frame activates every target once.
            if (!_isActivated && _shouldActivate)
            {
                foreach (GameObject obj in _objectsToActivate)
                {
                    obj.SetActive(true);
                }
                _isActivated = true;
            }
            else if (_isActivated && !_shouldActivate)
            {
                foreach (GameObject obj in _objectsToActivate)
                {
                    obj.SetActive(false);
                }
                _isActivated = false;
            }
        }

        void OnTriggerExit(Collider col)
        {
            if (!_objectsInRange.Contains(col.gameObject))
            {
                return;
            }

            _objectsInRange.Remove(col.gameObject);
            if (_objectsInRange.Count == 0)
            {
                _shouldActivate = false;
            }
        }

        void OnTriggerEnter(Collider col)
        {
            if (_objectsInRange.Contains(col.gameObject))
            {
                return;
            }

            // GetComponent returns null when the type is absent, and UnityEngine.Object's bool
            // conversion turns that into false.
            if (col.gameObject.GetComponent(_typeThatCausesActivation))
            {
                _objectsInRange.Add(col.gameObject);
                _shouldActivate = true;
            }
        }
    }

}
