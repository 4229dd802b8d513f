/*
 * Removes and destroys list entries configured for the platform the game is running on, then lays
 * the list out again.
 */
using UnityEngine;

namespace Melbetix.SuperLucky.Ui
{

  public class UiRemoveListItemOnPlatform : MonoBehaviour
  {

    [System.Serializable]
    private class PlatformItemPair
    {
      public RuntimePlatform PlatformToRemoveFrom;
      public GameObject ObjectToRemove;
    }

    [SerializeField]
    private PlatformItemPair[] _itemPairs;

    public void RemoveFromList(UIList list)
    {
      for (int i = 0; i < _itemPairs.Length; ++i)
      {
        if (Application.platform != _itemPairs[i].PlatformToRemoveFrom)
          continue;
        // Only objects the list actually held are destroyed, so an entry that is absent or listed
        // twice is not destroyed twice. Layout runs even when nothing was removed.
        if(list.ListObjects.Remove(_itemPairs[i].ObjectToRemove))
        {
          DestroyImmediate(_itemPairs[i].ObjectToRemove);
        }
      }
      list.DoLayout();
    }
  }
}
