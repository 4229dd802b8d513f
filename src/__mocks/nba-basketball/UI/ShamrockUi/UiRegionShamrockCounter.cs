/*
 * Shows a region's collected and total clover counts in a text label and copies the collected
 * figure into the shared ShamrockCollectionManager instance. Awake resolves the world map service
 * from TypeRegistry, so UpdateCounter relies on Awake having run first.
 */
using Melbetix.Unity.Config;
using Melbetix.SuperLucky;
using UnityEngine;
using TMPro;
using Melbetix.SuperLucky.WorldMap;
using Melbetix.SuperLucky.StatTracking;

namespace Melbetix.SuperLucky.Ui
{
  public class UiRegionShamrockCounter : MonoBehaviour
  {
    [SerializeField]
    private TextMeshProUGUI _regionShamrockCount = null;

    private float _numCollectedShamrocks;
    private int _totalShamrocksToCollect;

    private IWorldMapManager _worldMapManager;
    private IStatTracker _statTracker;

    void Awake()
    {
      if(_regionShamrockCount != null)
      {
        _regionShamrockCount.gameObject.SetActive(true);
      }
      
      _worldMapManager = TypeRegistry.Resolve<IWorldMapManager>();
      _statTracker = TypeRegistry.Resolve<IStatTracker>();
      _numCollectedShamrocks = 0;
    }

    
    public void UpdateCounter(string regionID)
    {
      _totalShamrocksToCollect = _worldMapManager.GetRegionTotalShamrockCount(regionID);
      _numCollectedShamrocks = HubDoorsManager.CalculateTotalCollectedShamrocksInRegion(regionID);
      // The collected count is a float rounded only for display, so 4.6 of 12 shows as "5 / 12
      // Clovers".
      _regionShamrockCount.text = Mathf.RoundToInt(_numCollectedShamrocks) + " / " + _totalShamrocksToCollect + " Clovers";
      // The unrounded value is stored here.
      ShamrockCollectionManager.Instance._currentRegionShamrockCount = _numCollectedShamrocks;
    }
  }
}
