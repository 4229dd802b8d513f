/*
 * Runs a ring of region-select buttons laid out on a circle around a pivot. The whole group turns
 * by one angle step per index, so the chosen button moves to the same place on screen. Left and
 * right step between regions, forward loads the selected region's hub, and back closes the ring.
 * Awake wires the shared triggers to Open and Close, reads the region list and region infos, and
 * lays out the buttons, so Open only works after Awake. Update and the rotation coroutine share
 * _currentRegionIndex and the rotating flag.
 */
using System.Collections;
using UnityEngine;
using Melbetix.SuperLucky;
using Melbetix.SuperLucky.Global;
using Melbetix.SuperLucky.EditorHelpers;
using Melbetix.Unity.Events;
using System;
using Melbetix.SuperLucky.Gameplay.Player;
using Melbetix.SuperLucky.Input;
using Melbetix.SuperLucky.Gameplay;
using UnityEngine.SceneManagement;
using Melbetix.SuperLucky.Gameplay.GameProgress;
using Melbetix.SuperLucky.UnlockTracking;
using TMPro;
using Melbetix.Unity.Config;
using Melbetix.SuperLucky.WorldMap;
using System.Collections.Generic;

namespace Melbetix.SuperLucky.Ui
{
    public class WorldSwapping : MonoBehaviour
    {
        /// <summary>
        /// The button whose name the label shows and whose hub forward input loads; it is kept in
        /// step with _currentRegionIndex.
        /// </summary>
        private RegionSelectButton currentButton;

        /// <summary>
        /// Degrees between neighbouring buttons and the group's turn per step; with 17, index 3
        /// sits at 51 degrees.
        /// </summary>
        [SerializeField] private int _angleBetweenButtons = 17;
        [SerializeField] private int _distanceFromPivot = 7;

        public GameObject[] RegionButtons
        {
            get { return _regionButtons; }
            private set { _regionButtons = value; }
        }

        /// <summary>
        /// Shared trigger that calls Open.
        /// </summary>
        [SerializeField]
        [TooltipAttribute("The trigger which is received to start the cutscene")]
        [SharedTrigger(VisualLinkType.Trigger, false)]
        private string _startSequenceListener;

        /// <summary>
        /// Sent whenever input closes the ring, whether or not a region then loads.
        /// </summary>
        [SerializeField]
        [TooltipAttribute("The trigger which is sent when the book is closed has ended")]
        [SharedTrigger(VisualLinkType.Trigger, true)]
        private string _sequenceEndedSender;

        /// <summary>
        /// Shared trigger that calls Close.
        /// </summary>
        [SerializeField]
        [TooltipAttribute("The trigger which is received to start the cutscene")]
        [SharedTrigger(VisualLinkType.Trigger, false)]
        private string _endSequenceListener;

        [SerializeField]
        private GameObject[] _regionButtons;

        [SerializeField]
        private GameObject _regionButtonGroup;

        [SerializeField]
        private TextMeshPro _regionText;
        private bool _swappingWorlds;

        private int _regionSize;


        /// <summary>
        /// Starting index for Awake and Open; it must be valid for both _regionButtons and the
        /// region list.
        /// </summary>
        [HeaderAttribute("Index of the Region this Book should open up to")]
        public int _regionIndex;

        private RegionInfo _currentRegion;
        private RegionList _regionList;
        /// <summary>
        /// Set for the whole of RotateToAngle, including its settle delay; while it is set, Update
        /// ignores left, right and forward.
        /// </summary>
        private bool rotating;
        /// <summary>
        /// Open passes !_open to BloopRegion before setting it, which tells BloopRegion whether the
        /// ring was closed beforehand.
        /// </summary>
        private bool _open;
        private int _currentRegionIndex;
        private IWorldMapManager _worldMapManager;
        private Dictionary<string, RegionInfo> _regionDictionary;
        [SerializeField] private UiOrganizeLevelButtons _levelLayout;

        /// <summary>
        /// Turns an angle measured clockwise from straight up into a circle offset, with sin for x
        /// and cos for y. At 17 degrees and a distance of 7 the offset is about (2.05, 6.69); at 0
        /// degrees it is (0, 7).
        /// </summary>
        private Vector3 GetPosition(float degrees, float dist)
        {
            float rad = degrees * Mathf.PI / 180;

            float x = Mathf.Sin(rad) * dist;
            float y = Mathf.Cos(rad) * dist;

            return new Vector3(x, y);
        }        

        /// <summary>
        /// Button i goes at angle step × i and takes the region of entry i in the loaded list, so
        /// button order follows list order and the list needs at least as many entries as there are
        /// buttons.
        /// </summary>
        public void LayoutButtons()
        {
            for (int i = 0; i < _regionButtons.Length; i++)
            {
                Vector3 pos = GetPosition(_angleBetweenButtons * i, _distanceFromPivot);
                _regionButtons[i].transform.position = _regionButtonGroup.transform.position + pos;
                RegionInfo region;
                _regionDictionary.TryGetValue(_regionList.Regions[i], out region);
                _regionButtons[i].GetComponent<RegionSelectButton>().RegionId = region.Region;
            }
        }

        /// <summary>
        /// Clears _swappingWorlds one second after it starts.
        /// </summary>
        IEnumerator PauseInteraction()
        {
            yield return new WaitForSeconds(1f);
            _swappingWorlds = false;
        }

        /// <summary>
        /// Slerps the group to an absolute Euler rotation over inTime seconds. With an inTime of 0
        /// the step is infinite, so the loop runs once at t = 0, waits a frame and then snaps to
        /// the target.
        /// </summary>
        private IEnumerator RotateToAngle(Vector3 byAngles, float inTime)
        {
            rotating = true;

            var fromAngle = _regionButtonGroup.transform.rotation;
            var toAngle = Quaternion.Euler(byAngles);

            for (var t = 0f; t < 1; t += Time.deltaTime / inTime)
            {
                _regionButtonGroup.transform.rotation = Quaternion.Slerp(fromAngle, toAngle, t);
                yield return null;
            }

            // The loop exits before t reaches 1, so the exact target is set here.
            _regionButtonGroup.transform.rotation = toAngle;

            yield return new WaitForSeconds(.05f); //just to give it some time to settle.
            rotating = false;
        }

        private void Awake()
        {

            CheckpointManager.Clear(null);

            SharedTrigger.Listen(this, Open, _startSequenceListener);
            SharedTrigger.Listen(this, Close, _endSequenceListener);

            // The hub is updated with the active scene's name before the region infos are read.
            _worldMapManager = TypeRegistry.Resolve<IWorldMapManager>();
            _worldMapManager.UpdateHub(SceneManager.GetActiveScene().name);
            _regionDictionary = _worldMapManager.GetAllRegionInfos();

            // Region ids come from a resource at a fixed path; if the load returns null, the next
            // line throws.
            _regionList = Resources.Load<RegionList>("Prefabs/LevelMeta/Worlds");
            _regionSize = _regionList.Regions.Length;

            currentButton = _regionButtons[_regionIndex].GetComponent<RegionSelectButton>();

            _regionText.text = currentButton.RegionName;
            // The label is filled in now but stays hidden until Open.
            _regionText.gameObject.SetActive(false);

            // If the list id has no dictionary entry, TryGetValue leaves _currentRegion at its
            // default.
            _regionDictionary.TryGetValue(_regionList.Regions[_regionIndex], out _currentRegion);
            LayoutButtons();
        }

        public void Close()
        {
            CloseBook();
        }

        /// <summary>
        /// Hides the ring and label but keeps _currentRegionIndex; the next Open resets it to
        /// _regionIndex.
        /// </summary>
        private void CloseBook()
        {
            _regionButtonGroup.SetActive(false);
            _regionText.gameObject.SetActive(false);
            _open = false;
        }

        public void Open()
        {
            OpenToRegion(_regionIndex);
        }

        /// <summary>
        /// Snaps with zero duration to the region's angle, shows its name, and animates its level
        /// buttons.
        /// </summary>
        private void OpenToRegion(int regionIndex)
        {
            _currentRegionIndex = regionIndex;
            StartCoroutine(RotateToAngle(Vector3.forward * (_angleBetweenButtons * _currentRegionIndex), 0));


            currentButton = _regionButtons[_currentRegionIndex].GetComponent<RegionSelectButton>();
            _regionButtonGroup.SetActive(true);
            _regionText.text = currentButton.RegionName;
            _regionText.gameObject.SetActive(true);
            _regionDictionary.TryGetValue(_regionList.Regions[_currentRegionIndex], out _currentRegion);
            StartCoroutine(_levelLayout.BloopRegion(_currentRegion, _currentRegionIndex, !_open));
            _open = true;
        }

        //Check if button is pressed and move the button accordingly
        private void Update()
        {
            //Button to move right
            if (UIInputManager.Right.WasPressed && _currentRegionIndex < _regionButtons.Length - 1 && !rotating)
            {

                //To stop sync problems, stops the current rotation action
                StopCoroutine("RotateToAngle");

                //Deselect current button
                _regionButtons[_currentRegionIndex].GetComponent<Animator>().SetBool("LevelButtonSelected", false);

                // From index 2 with a step of 17, the new target is 51 degrees about Z.
                _currentRegionIndex++;
                StartCoroutine(RotateToAngle(Vector3.forward * (_angleBetweenButtons * _currentRegionIndex), .2f));
                currentButton = _regionButtons[_currentRegionIndex].GetComponent<RegionSelectButton>();

                //Select next button
                _regionButtons[_currentRegionIndex].GetComponent<Animator>().SetBool("LevelButtonSelected", true);

                _regionText.text = currentButton.RegionName;

            }

            //Button to move left
            if (UIInputManager.Left.WasPressed && _currentRegionIndex > 0 && !rotating)
            {
                //To stop sync problems, stops the current rotation action
                StopCoroutine("RotateToAngle");

                //Deselect current button
                _regionButtons[_currentRegionIndex].GetComponent<Animator>().SetBool("LevelButtonSelected", false);

                _currentRegionIndex--;
                // Vector3.back times a negated product equals Vector3.forward times that product,
                // so both directions use the same target; index 1 gives 17 degrees.
                StartCoroutine(RotateToAngle(Vector3.back * (-_angleBetweenButtons * _currentRegionIndex), .2f));
                currentButton = _regionButtons[_currentRegionIndex].GetComponent<RegionSelectButton>();

                _regionButtons[_currentRegionIndex].GetComponent<Animator>().SetBool("LevelButtonSelected", true);
                _regionText.text = currentButton.RegionName;

            }

            // Forward needs the ring open, no turn in progress and an unlocked region; it closes
            // the ring, sends the end trigger and then loads the hub.
            if (UIInputManager.Forward.WasPressed && !rotating && _open && currentButton.isUnlocked)
            {
                Close();
                SharedTrigger.Send(_sequenceEndedSender, this.gameObject, ClockworkTriggerType.Manual);

                currentButton.LoadRegionHubWorld();
            }

            // Back does not check rotating, so it can close the ring mid-turn.
            if (UIInputManager.Back.WasPressed && _open)
            {
                Close();
                SharedTrigger.Send(_sequenceEndedSender, this.gameObject, ClockworkTriggerType.Manual);
            }

        }
    }
}
