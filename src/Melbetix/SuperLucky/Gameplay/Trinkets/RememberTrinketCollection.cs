using Melbetix.SuperLucky.Records;
using UnityEngine;

namespace Melbetix.SuperLucky.Gameplay.Trinkets
{
    // Remembers the trinket beside it as an item collected in the level's stats (under the id it is given), and
    // hides it when the level's stats already have it.
    public class RememberTrinketCollection : MonoBehaviour
    {
        [SerializeField]
        private string _itemId;

        public void SetItemId(string itemId)
        {
            _itemId = itemId;
        }

        private void Start()
        {
            Trinket trinket = GetComponent<Trinket>();
            if (trinket != null)
            {
                trinket.OnCollectCallback += OnCollect;
            }
            if (!string.IsNullOrEmpty(_itemId) && SuperLuckyRecordManager.Instance.LevelStats.HasCollectedItem(_itemId))
            {
                gameObject.SetActive(false);
            }
        }

        private void OnCollect()
        {
            if (!string.IsNullOrEmpty(_itemId))
            {
                SuperLuckyRecordManager.Instance.LevelStats.CollectItem(_itemId);
            }
        }
    }
}
