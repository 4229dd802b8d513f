/*
 * Moves this object's Y to the active level's death height once all scenes have loaded, keeping X
 * and Z. The handler is subscribed in Awake and removed in OnDestroy.
 */
using Melbetix.SuperLucky.Global;
using UnityEngine;

namespace Melbetix.SuperLucky.Startup
{
    public class SetYToDeathY : MonoBehaviour
    {
        void OnAllScenesLoaded()
        {
            Vector3 pos = transform.position;
            transform.position = new Vector3(pos.x, GameConfiguration.Instance.ActiveLevelSettings.DeathY, pos.z);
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
