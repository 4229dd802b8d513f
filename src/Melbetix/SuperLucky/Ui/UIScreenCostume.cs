using UnityEngine;

namespace Melbetix.SuperLucky.Ui
{
    // The costume screen; while it is open the pause menu stays away, and a change of user closes it.
    public class UIScreenCostume : MonoBehaviour
    {
        public static UIScreenCostume Instance { get; private set; }

        private void Awake()
        {
            Instance = this;
        }

        private void OnDestroy()
        {
            if (Instance == this)
            {
                Instance = null;
            }
        }

        public void Hide(bool animate, bool destroy)
        {
            gameObject.SetActive(false);
            if (destroy)
            {
                Destroy(gameObject);
            }
        }
    }
}
