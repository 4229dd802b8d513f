/*
 * Picks a prefab at random from a serialized list, with each entry's chance proportional to its
 * weight. Start sums the weights once into _totalPoolWeight. GetPrefab draws a number in that
 * range and walks a running total until the total reaches the draw.
 */
using UnityEngine;

namespace Melbetix.SuperLucky.Utilities
{
    public class RandomPrefabPool : MonoBehaviour
    {
        [SerializeField]
        private PoolItem[]      _prefabPool;

        /// <summary>
        /// Recomputed only in Start, so weight edits made afterwards are not reflected.
        /// </summary>
        private float           _totalPoolWeight;

        [System.Serializable]
        private class PoolItem
        {
            [SerializeField]
            private GameObject          _prefab;
            [SerializeField]
            private float               _weight;

            public GameObject           Prefab { get { return _prefab; } }
            public float                Weight { get { return _weight; } }
        }

        private void             Start()
        {
            UpdatePoolTotalWeight();
        }

        public GameObject       GetPrefab()
        {
            GameObject          selectedPrefab = null;
            float               randomSelection = 0.0f;
            float               cumulativeWeight = 0.0f;

            // Example: weights 1 and 3 give a total of 4, and a draw of 2.5 passes 1 and stops at
            // 4, returning the second prefab. An empty pool returns null.
            randomSelection = Random.Range( 0.0f, _totalPoolWeight );
            for( int i = 0; i < _prefabPool.Length; i++)
            {
                cumulativeWeight += _prefabPool[i].Weight; 
                if( randomSelection <= cumulativeWeight )
                {
                    selectedPrefab = _prefabPool[i].Prefab;
                    break;
                }
            }

            return selectedPrefab;
        }

        private void            UpdatePoolTotalWeight()
        {
            _totalPoolWeight = 0.0f;
            for( int i = 0; i < _prefabPool.Length; i++)
            {
                _totalPoolWeight += _prefabPool[i].Weight;
            }
        }
    }
}
