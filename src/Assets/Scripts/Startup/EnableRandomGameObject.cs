/*
 * Turns on one randomly picked object from a serialized pool and moves it to a used list so it
 * can't be picked again, and ResetObjects returns every used object to the pool. With
 * EnableOnStart set, Start makes one pick and the component then destroys itself.
 */
using UnityEngine;
using System.Collections.Generic;

namespace Melbetix.SuperLucky.Startup
{
    /// <summary>
    /// Disables all objects but one
    /// </summary>
    public class EnableRandomGameObject : MonoBehaviour
    {
        [SerializeField]
        public bool EnableOnStart = true;

        [SerializeField]
        private List<GameObject> _enableChoices = new List<GameObject>();

        private List<GameObject> _usedObjects = new List<GameObject>();

        void Start()
        {
            if (EnableOnStart)
            {
                EnableRandomObject();
            }
        }

        /// <summary>
        /// Remove Random Element From List
        /// </summary>
        public void EnableRandomObject()
        {
            if (_enableChoices.Count > 0)
            {
                // With 3 choices, rndChoice is 0, 1 or 2, because the int maximum is exclusive.
                int rndChoice = Random.Range(0, _enableChoices.Count);
                GameObject obj = _enableChoices[rndChoice];
                // A null entry is not removed, so it stays in the pool.
                if (obj != null)
                {
                    obj.SetActive(true);
                    _enableChoices.Remove(obj);
                    _usedObjects.Add(obj);
                }
            }

            if (EnableOnStart)
            {
                // This removes only this component, not the object that was just activated.
                Destroy(this);
            }
        }

        /// <summary>
        /// Resets the used objects
        /// </summary>
        public void ResetObjects()
        {
            for (int i = _usedObjects.Count - 1; i >= 0; i--)
            {
                GameObject obj = _usedObjects[i];
                _usedObjects.RemoveAt(i);
                _enableChoices.Add(obj);
            }
        }
    }
}
