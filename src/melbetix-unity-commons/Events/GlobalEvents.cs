/*
 * Offers one shared EventNode through a lazily created singleton. Reading Node spawns a new
 * GameObject carrying this component when no instance exists yet.
 */
using UnityEngine;

namespace Melbetix.Unity.Events
{
    public class GlobalEvents : MonoBehaviour
    {
        private static GlobalEvents _instance;

        private EventNode _events = new EventNode();

        /// <summary>
        /// Lets callers check for an instance without creating one.
        /// </summary>
        public static bool HasInstance
        {
            get { return _instance != null; }
        }

        public static EventNode Node
        {
            get { return Instance.Events; }
        }

        private static GlobalEvents Instance
        {
            get
            {
                if (_instance == null)
                {
                    _instance = new GameObject("_GlobalEvents").AddComponent<GlobalEvents>();
                }
                return _instance;
            }
        }

        public EventNode Events
        {
            get { return _events; }
        }

        private void Awake()
        {
            // Only the first instance registers; later ones keep their own EventNode, which Node
            // never returns.
            if (_instance == null)
            {
                _instance = this;
            }
        }
    }
}
