/*
 * Moves this object's Y to the active level's ceiling height once all scenes have loaded, keeping
 * X and Z. The handler is subscribed to the static event in Awake and removed in OnDestroy.
 */
using Melbetix.SuperLucky.Global;
using UnityEngine;

namespace Melbetix.SuperLucky.Startup
{
    public class SetYToCeilingY : MonoBehaviour
    {
        void OnAllScenesLoaded()
        {
            Vector3 pos = transform.position;
            transform.position = new Vector3(pos.x, GameConfiguration.Instance.ActiveLevelSettings.CeilingY, pos.z);
        }

        void Awake()
        {
            GameConfiguration.OnAllScenesLoaded += OnAllScenesLoaded;
        }

        void OnDestroy()
        {
            // Removing the handler stops the static event from calling into a destroyed object.
            GameConfiguration.OnAllScenesLoaded -= OnAllScenesLoaded;
        }
    }
}
