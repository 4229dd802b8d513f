/*
 * Waits for the player controller's action button and then asks GameHook to load LevelToLoad with
 * the chosen load type. The _startedLoad flag makes this fire once per component. Frames with no
 * player controller or input are skipped.
 */
using Melbetix.SuperLucky.Gameplay.Player;
using UnityEngine;

namespace Melbetix.SuperLucky.Ui
{
    public class UILoadLevelOnButtonPress : MonoBehaviour
    {
        public string LevelToLoad;
        [SerializeField]
        public GameHook.LoadType _LoadType = GameHook.LoadType.Reload;
        bool _startedLoad;

        private void Update()
        {
            if(_startedLoad)
            {
                return;
            }

            if(PlayerController.Instance == null || PlayerController.Instance.Input == null)
            {
                return;
            }

            if(PlayerController.Instance.Input.ActionButtonDown)
            {
                _startedLoad = true;
                GameHook.Instance.LoadScene(LevelToLoad, _LoadType);
            }
        }
    }
}
