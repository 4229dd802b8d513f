using System.Linq;
using Melbetix.SuperLucky.Player;
using Melbetix.SuperLucky.Ui.Costume;
using UnityEngine;

namespace Melbetix.SuperLucky.Ui
{
    // The costume screen; while it is open the pause menu stays away, and a change of user closes it. Its carousel shows
    // the costumes, and the one it settles on is put on, if owned.
    public class UIScreenCostume : MonoBehaviour
    {
        public static UIScreenCostume Instance { get; private set; }

        [SerializeField] private CostumeScrollView _costumeScrollView;

        private void Awake()
        {
            Instance = this;
        }

        private void Start()
        {
            var manager = PlayerCostumeManager.Instance;
            _costumeScrollView.OnCostumeChanged.AddListener(costume => manager.TryActivateCostume(costume));
            _costumeScrollView.UpdateData(manager.AvailableHeadCostumes.Concat(manager.AvailableBodyCostumes).ToArray());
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
