/*
 * In Awake, removes its whole GameObject at once when the game configuration reports a restricted
 * SKU. Otherwise the object is left alone.
 */
using UnityEngine;
using Melbetix.SuperLucky.Global;
using Melbetix.Core.Debug;

namespace Melbetix.SuperLucky.Startup
{
    public class DestroyIfRestrictedSku : MonoBehaviour 
    {
        void Awake()
        {
            if (GameConfiguration.Instance.IsRestrictedSKU)
            {
                DestroyImmediate(gameObject);
            }
        }

        void OnDisable()
        {
        }

        void OnDestroy()
        {
        }
    }
}
