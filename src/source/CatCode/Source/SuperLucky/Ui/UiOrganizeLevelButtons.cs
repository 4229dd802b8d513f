/*
 * Arranges a region's level-select buttons on an arc around a pivot and lets the player step
 * through them with the left stick, rotating the pivot so the chosen slot swings into place.
 * BloopRegion swaps regions by hiding the panel, rebuilding the buttons from the region's main
 * levels through UpdateLayout, which first resets selection and rotation, and then showing the
 * panel again. Update polls input every frame but ignores movement and confirm while a rotation or
 * region swap is running, tracked by the rotating and regionBlooping flags. Only a window of
 * buttons around the selection stays active, and confirm either loads the selected unlocked level
 * or tries to unlock a gate.
 */
using Melbetix.SuperLucky.WorldMap;
using System.Collections;
using System.Collections.Generic;
using TMPro;
using UnityEngine;
using UnityEngine.Serialization;

namespace Melbetix.SuperLucky.Ui
{
  using Game = global::Game;
  public class UiOrganizeLevelButtons : MonoBehaviour
  {
    public Animator HideShowAnimator;
    public GameObject _pivot;
    [SerializeField]
    int _angleBetweenButtons = 17;
    [SerializeField]
    int _distanceFromPivot = 7;
    [SerializeField]
    GameObject[] _levelButtons;
    [SerializeField]
    TextMeshPro _levelNameText;
    [SerializeField]
    TextMeshPro _levelDescriptionText;
    [SerializeField]
    GameObject _playButton;
    [SerializeField]
    GameObject _detailButton;
    UiRegionShamrockCounter _regionShamrockCounter;
    LevelSelectButton currentButton;
    bool regionBlooping = false;
    int size;
    static RegionInfo _currentRegionInfo;
    static int _currentRegionIndex;
    [Header("Effects")]
    [SerializeField]
    string _currentButtonAura = "fxs_LevelButtonAura01";
    /// <summary>
    /// Static, so it is shared by every instance; Awake and ResetEverything set it back to 0.
    /// </summary>
    static int _currentLevelIndex = 0;
    float _shamrocksCollected;
    int _regionIndex;
    bool rotating = false;
    float t;
    [SerializeField]
    GameObject _page;

    /// <summary>
    /// Turns an angle measured clockwise from straight up into an offset, with x = sin and y = cos:
    /// 0 degrees at distance 7 gives (0, 7, 0), and 17 degrees gives about (2.05, 6.69, 0).
    /// </summary>
    Vector3 GetPosition(float degrees, float dist)
    {
      const float toRad = Mathf.PI / 180.0f;
      var theta = degrees * toRad;
      var nx = Mathf.Sin(theta) * dist;
      var ny = Mathf.Cos(theta) * dist;
      return new Vector3(nx, ny);
    }

    /// <summary>
    /// Button i sits at i * _angleBetweenButtons degrees, so button 2 is at 34 with the defaults.
    /// Offsets are added to the pivot's position without applying its rotation.
    /// </summary>
    public void LayoutButtons()
    {
      for (int i = 0; i < size; i++)
      {
        Vector3 pos = GetPosition(_angleBetweenButtons * i, _distanceFromPivot);
        _levelButtons[i].transform.position = _pivot.transform.position + pos;
      }
    }

    public void UnlockFirstLevel()
    {
      _levelButtons[0].GetComponent<LevelSelectButton>().UnlockLevel();
    }

    /// <summary>
    /// Keeps the region's order and skips null entries, so index i here is the level that button i
    /// shows.
    /// </summary>
    private List<LevelInfo> GetOnlyMainLevels(RegionInfo regionInfo)
    {
      List<LevelInfo> levelInfos = new List<LevelInfo>();

      for (int i = 0; i < regionInfo.LevelInfoCount; i++)
      {
        LevelInfo info = regionInfo.GetLevelInfoAt(i);

        if (info != null && info.IsMain)
        {
          levelInfos.Add(info); 
        }
      }
      return levelInfos;
    }

    /// <summary>
    /// Unless openFirst is set, the panel hides and waits half a second so the rebuild happens out
    /// of view. regionBlooping stays true throughout, which blocks input in Update.
    /// </summary>
    public IEnumerator BloopRegion(RegionInfo regionInfo, int regionIndex, bool openFirst = false)
    {
      _currentRegionIndex = regionIndex;
      _currentRegionInfo = regionInfo;

      regionBlooping = true;

      if (!openFirst)
      {
        EnablePlayButton(false);
        HideShowAnimator.SetTrigger("Disappear");
        yield return new WaitForSeconds(0.5f);
      }

      transform.rotation = Quaternion.identity;

      UpdateLayout(regionInfo, regionIndex);
      UnlockFirstLevel();

      HideShowAnimator.SetTrigger("Appear");
      EnablePlayButton(true);

      regionBlooping = false;
    }

    /// <summary>
    /// Button i gets main level i, and buttons past the main-level count are deactivated.
    /// ResetEverything runs first, so the selection is index 0 here. The new size bounds stick
    /// navigation, but LayoutButtons is not re-run.
    /// </summary>
    public void UpdateLayout(RegionInfo regionInfo, int regionIndex)
    {
      ResetEverything();

      var onlyMainLevels = GetOnlyMainLevels(regionInfo);
      size = onlyMainLevels.Count;

      _regionIndex = regionIndex;

      for (int i = 0; i < _levelButtons.Length; i++)
      {
        if (i >= size)
        {
          _levelButtons[i].SetActive(false);
        }
        else
        {
          var button = _levelButtons[i].GetComponent<LevelSelectButton>();
          button.UpdateLayout(onlyMainLevels[i], regionIndex);
        }
      }

      currentButton = _levelButtons[_currentLevelIndex].GetComponent<LevelSelectButton>();
      currentButton.ShowSockets();

      _regionShamrockCounter.UpdateCounter(regionInfo.Region);
    }

    /// <summary>
    /// The rotation target works out to zero degrees because the index was just set to 0. Only
    /// buttons 0 to 3 are re-enabled; later ones are shown by ShowHideNewButtons as the selection
    /// moves.
    /// </summary>
    public void ResetEverything()
    {
      rotating = false;

      _currentLevelIndex = 0;
      _shamrocksCollected = 0;
      _regionIndex = 0;

      StopCoroutine("RotateToAngle");
      StartCoroutine(RotateToAngle(Vector3.back * (-_angleBetweenButtons * _currentLevelIndex), 0.2f));

      for (int i = 0; i < _levelButtons.Length; i++)
      {
        if (i < 4)
        {
          _levelButtons[i].SetActive(true);
        }

        _levelButtons[i].GetComponent<Animator>().SetBool("LevelButtonSelected", false);
      }

      _levelButtons[_currentLevelIndex].GetComponent<Animator>().SetBool("LevelButtonSelected", true);
    }

    void TurnPageLeft()
    {
      _page.SetActive(true);
      _page.GetComponent<Animator>().SetTrigger("TurnLeft");
    }

    void TurnPageRight()
    {
      _page.SetActive(true);
      _page.GetComponent<Animator>().SetTrigger("TurnRight");
    }

    /// <summary>
    /// t advances by deltaTime / inTime, so 0.2 s at 60 fps takes about 12 frames, and the last
    /// assignment snaps to the exact target. rotating stays true another 0.05 s, which holds off
    /// the next stick step.
    /// </summary>
    IEnumerator RotateToAngle(Vector3 byAngles, float inTime)
    {
      rotating = true;

      Quaternion fromAngle = transform.rotation;
      Quaternion toAngle = Quaternion.Euler(byAngles);

      t = 0f;
      while (t < 1)
      {
        _pivot.gameObject.transform.rotation = Quaternion.Slerp(fromAngle, toAngle, t);
        yield return null;
        t += Time.deltaTime / inTime;
      }

      _pivot.gameObject.transform.rotation = toAngle;

      yield return new WaitForSeconds(0.05f);
      rotating = false;
    }

    void EnablePlayButton(bool state)
    {
      _playButton.SetActive(state);
      _detailButton.SetActive(state);
    } 

    /// <summary>
    /// min and max are the current index minus and plus 3. Moving forward from index 5 shows button
    /// 9 (if within size) and hides button 2; moving back from index 5 hides button 8 and shows
    /// button 1.
    /// </summary>
    void ShowHideNewButtons(int min, int max, bool increasingIndex)
    {
      if (!increasingIndex)
      {
        if (max + 1 < _levelButtons.Length)
        {
          _levelButtons[max].SetActive(false);
        }

        if (min - 1 >= 0)
        {
          _levelButtons[min - 1].SetActive(true);
        }
      }
      else
      {
        if (max + 1 < size && max + 1 < _levelButtons.Length)
        {
          _levelButtons[max + 1].SetActive(true);
        }

        if (min - 1 >= 0)
        {
          _levelButtons[min].SetActive(false);
        }
      }
    }

    /// <summary>
    /// A locked non-gate button only shakes; a gate unlocks once the region's shamrock count
    /// reaches its requirement.
    /// </summary>
    void TryUnlock()
    {
      if (currentButton.isGate)
      {
        _shamrocksCollected = ShamrockCollectionManager.Instance._currentRegionShamrockCount;
        if (_shamrocksCollected >= currentButton.ShamrockRequirementToUnlock)
        {
          currentButton.UnlockLevel();
        }
        else
        {
          currentButton.ShakeLock();
        }
      }
      else
      {
        currentButton.ShakeLock();
      }
    }

    void Awake()
    {
      _currentLevelIndex = 0;
      rotating = false;

      size = _levelButtons.Length;

      currentButton = _levelButtons[_currentLevelIndex].GetComponent<LevelSelectButton>();
      _regionShamrockCounter = GetComponent<UiRegionShamrockCounter>();

      _levelButtons[_currentLevelIndex].GetComponent<Animator>().SetBool("LevelButtonSelected", true);

      EnablePlayButton(true);
      currentButton.ShowSockets();

      _pivot.transform.rotation = Quaternion.identity;

      LayoutButtons();
    }
    void Update()
    {
      // The window update uses the old index before it is incremented. rotating is set as soon as
      // the coroutine starts, so a held stick steps once per finished rotation rather than every
      // frame.
      if(Input.GlobalInputManager.LeftStick.Value.x > 0.5f && _currentLevelIndex < size - 1 && !rotating && !regionBlooping)
      {
        currentButton.HideSockets();
        EnablePlayButton(false);

        StopCoroutine("RotateToAngle");

        _levelButtons[_currentLevelIndex].GetComponent<Animator>().SetBool("LevelButtonSelected", false);

        ShowHideNewButtons(_currentLevelIndex - 3, _currentLevelIndex + 3, true);
        _currentLevelIndex++;

        TurnPageLeft();

        // The target z angle is angle * index, e.g. 51 degrees for index 3; the leftward branch
        // reaches the same value through Vector3.back and a negated angle.
        StartCoroutine(RotateToAngle(Vector3.forward * (_angleBetweenButtons * _currentLevelIndex), 0.2f));

        currentButton = _levelButtons[_currentLevelIndex].GetComponent<LevelSelectButton>();
        if (currentButton.isUnlocked)
        {
          EnablePlayButton(true);
          currentButton.ShowSockets();
        }

        _levelButtons[_currentLevelIndex].GetComponent<Animator>().SetBool("LevelButtonSelected", true);
      }
      if (Input.GlobalInputManager.LeftStick.Value.x < -0.5f && _currentLevelIndex > 0 && !rotating && !regionBlooping)
      {
        currentButton.HideSockets();
        EnablePlayButton(false);

        StopCoroutine("RotateToAngle");

        _levelButtons[_currentLevelIndex].GetComponent<Animator>().SetBool("LevelButtonSelected", false);

        ShowHideNewButtons(_currentLevelIndex - 3, _currentLevelIndex + 3, false);
        _currentLevelIndex--;

        TurnPageRight();

        StartCoroutine(RotateToAngle(Vector3.back * (-_angleBetweenButtons * _currentLevelIndex), 0.2f));

        currentButton = _levelButtons[_currentLevelIndex].GetComponent<LevelSelectButton>();
        if (currentButton.isUnlocked)
        {
          EnablePlayButton(true);
          currentButton.ShowSockets();
        }

        _levelButtons[_currentLevelIndex].GetComponent<Animator>().SetBool("LevelButtonSelected", true);
      }

      if(Input.GlobalInputManager.Action1.WasPressed && !rotating && !regionBlooping)
      {
        if (currentButton.isUnlocked)
        {
          CheckpointManager.Clear(currentButton.LevelToLoad);
          StartCoroutine(Game.LoadLevelAsync(currentButton.LevelToLoad));
        }
        else
        {
          TryUnlock();
        }
      }

      _levelNameText.text = currentButton.LevelName;
      _levelDescriptionText.text = currentButton.isUnlocked ? currentButton.UnlockedText : currentButton.LockedText;
    }
  }//CLASS
}//NAMESPACE
