/*
 * Makes one clickable region marker on the world map. Start works out the region's shamrock total
 * and unlock state from its chapter ID, then adds a mouse collider so clicks reach OnClicked.
 * OnClicked finds this button's position in the parent WorldSwapping's button list. The first
 * click on a button selects its region. A second click on the region already selected closes the
 * selector and loads that region's hub scene.
 */
using I2.Loc;
using Melbetix.SuperLucky.Camera;
using Melbetix.SuperLucky.Gameplay.Player;
using Melbetix.SuperLucky.Input;
using Melbetix.SuperLucky.Records;
using Melbetix.SuperLucky.StatTracking;
using Melbetix.SuperLucky.WorldMap;
using Melbetix.Unity.Config;
using System;
using System.Linq;
using TMPro;
using UnityEngine;


namespace Melbetix.SuperLucky.Ui
{
    using Game = global::Game;
    public class RegionSelectButton : MonoBehaviour , IMouseClickable
    {        
        public bool isUnlocked;

        [SerializeField]
        private GameObject _playButton;

        [SerializeField]
        private Transform _warpPosition;

        //Object represents the "chapter_a,b,c,d" ID
        private string _regionID;
        [SerializeField]
        private string _regionName; 
        [SerializeField]
        private string _regionHubScene; 

        //Shamrock Count
        private float _regionShamrocksCollected; 
        private int _regionShamrocksTotal; 

        public string RegionId
        {
            get { return _regionID; }
            set { _regionID = value; }
        }
        public string RegionName
        {
            get { return _regionName; }
            set { _regionName = value; }
        }
        public string RegionHubScene
        {
            get { return _regionHubScene; }
            set { _regionHubScene = value; }
        }

        public void WarpPlayerToPosition()
        {
            PlayerController.Instance.Warp(_warpPosition, true);
        }

        public void LoadRegionHubWorld()
        {
            Game.LoadLevel(_regionHubScene, UnityEngine.SceneManagement.LoadSceneMode.Single);
        }

        private void Start()
        {
            //Initial set up for object    
            RegionName = _regionName; 
            var statTracker = TypeRegistry.Resolve<IStatTracker>();
            var worldMapManager = TypeRegistry.Resolve<IWorldMapManager>();
            _regionShamrocksTotal = worldMapManager.GetRegionTotalShamrockCount(_regionID);
             
            int regionUnlockedValue = 0;
            // Only the four chapter IDs map to a profile flag; any other ID leaves the value at 0,
            // so the region counts as locked.
            switch (_regionID)
            {
                case "chapter_a":
                    regionUnlockedValue = SuperLuckyRecordManager.Instance.ProfileStats.SkyWorldUnlocked.GetIntValue();
                    break;
                case "chapter_b":
                    regionUnlockedValue = SuperLuckyRecordManager.Instance.ProfileStats.VeggieVillageUnlocked.GetIntValue();
                    break;
                case "chapter_c":
                    regionUnlockedValue = SuperLuckyRecordManager.Instance.ProfileStats.HolidayCanyonUnlocked.GetIntValue();
                    break;
                case "chapter_d":
                    regionUnlockedValue = SuperLuckyRecordManager.Instance.ProfileStats.MostlyGhostlyUnlocked.GetIntValue();
                    break;
            }
            // The profile stores unlock state as an integer, and any positive value means
            // unlocked.
            isUnlocked = regionUnlockedValue > 0;

            // Added at runtime; this collider is what makes the object receive OnClicked through
            // IMouseClickable.
            gameObject.AddComponent<MouseCollider>(); 
        }  

        public void OnClicked(Vector3 mousePosition)
        {            
            WorldSwapping worldSwapping = gameObject.GetComponentInParent<WorldSwapping>();
            // Starts at -1 and is incremented before the comparison, so the first button in the
            // list gets index 0.
            int index = -1;

            foreach (GameObject button in worldSwapping.RegionButtons)
            {
                index++;

                if (button.GetComponent<RegionSelectButton>() == this)
                {
                    // Example: with region 2 selected, clicking button 0 selects it and reopens
                    // the selector. Clicking button 2 instead closes the selector and loads its
                    // hub scene in Single mode, which replaces the loaded scenes.
                    if (worldSwapping._regionIndex != index)
                    {
                        worldSwapping._regionIndex = index;
                        worldSwapping.Open();
                    }
                    else
                    {
                        worldSwapping.Close();
                        LoadRegionHubWorld();
                    }
                }
            }
        }


        public void OnMouseEntered(GameObject enteredObj)
        {

        }

        public void OnMouseExited(GameObject exitedObj)
        {
            
        }

        void Update()
        {
            // Reapplied every frame, so any other rotation set on this object is overwritten.
            transform.rotation = Quaternion.Euler(new Vector3(0, 180, 0)); //Rotate with sorting layer UI so knowing when clicked on is easier.
        }
    }
}
