/*
 * Switches on the components and objects listed for the current lighting mode. Start reads
 * IsDarkEnvironment from BiomeSettings, treating the mode as not dark when there is no instance.
 * It then calls Game.EnsureSetup and enables every entry whose flag matches. Entries for the other
 * mode are left as they are, not disabled.
 */
using UnityEngine;
using Melbetix.SuperLucky.Global;

namespace Melbetix.SuperLucky.Startup
{
    using Game = global::Game;
    public class EnvironmentEnabler : MonoBehaviour
    {
        /// <summary>
        /// Each entry pairs a mode flag with an optional component and an optional object to switch
        /// on.
        /// </summary>
        [System.Serializable]
        private class EnvironmentSingleEnabler
        {
            public bool IsDarkEnvironment;
            public MonoBehaviour TargetComponent;
            public GameObject TargetObject;
        }

        /// <summary>
        /// By default there is one dark entry and one light entry, neither with targets assigned.
        /// </summary>
        [SerializeField]
        private EnvironmentSingleEnabler[] _environmentEnablers = new EnvironmentSingleEnabler[]
        {
            new EnvironmentSingleEnabler()
            {
                IsDarkEnvironment = true
            },
            new EnvironmentSingleEnabler()
            {
                IsDarkEnvironment = false
            }
        };

        void Start()
        {
            bool isDarkEnvironment = false;
            if (BiomeSettings.Instance != null)
            {
                isDarkEnvironment = BiomeSettings.Instance.IsDarkEnvironment;
            }

            Game.EnsureSetup();
            for (int i = 0; i < _environmentEnablers.Length; i++)
            {
                if (_environmentEnablers[i].IsDarkEnvironment != isDarkEnvironment)
                {
                    continue;
                }

                MonoBehaviour target = _environmentEnablers[i].TargetComponent;
                GameObject obj = _environmentEnablers[i].TargetObject;
                // Each target is checked on its own, so an entry can set just one of the two.
                if (target != null)
                {
                    target.enabled = true;
                }
                if (obj != null)
                {
                    obj.SetActive(true);
                }
            }
        }
    }
}
