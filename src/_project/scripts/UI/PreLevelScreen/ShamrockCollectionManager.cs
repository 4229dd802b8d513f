/*
 * Records the shamrock values collected since the last read and hands them out as a sorted batch.
 * The list and the new-collection flag are static, so every instance shares them, and they survive
 * a new Instance taking over in Awake.
 */
using Melbetix.SuperLucky.Audio;
using Melbetix.SuperLucky.Records;
using Melbetix.SuperLucky.StatTracking;
using Melbetix.SuperLucky.WorldMap;
using Melbetix.Unity.Config;
using System.Collections.Generic;
using TMPro;
using UnityEngine;

namespace Melbetix.SuperLucky.Ui
{
    public class ShamrockCollectionManager : MonoBehaviour
    {
        public static ShamrockCollectionManager Instance { get; private set; }

        public float _currentRegionShamrockCount { get; set; }
        static List<int> _shamrockIdList = new List<int>();
        static bool _hasNewCollection = false;

        public void AddNewCollection(int shamrockValue)
        {
            // The first add after a read clears the old batch. For example, adding 5 and then 2
            // gives [2, 5]; after GetNewShamrockCollections, adding 7 leaves [7]. Duplicates are
            // kept.
            if (!_hasNewCollection)
                _shamrockIdList.Clear();

            _hasNewCollection = true;
            _shamrockIdList.Add(shamrockValue);
            _shamrockIdList.Sort(); //keep in order
        }

        public List<int> GetNewShamrockCollections()
        {
            // The live list is returned, not a copy, so a later add changes what the caller holds.
            var shamrocks = GetNewShamrockCollectionsInternal();
            _hasNewCollection = false;
            return shamrocks;
        }

        List<int> GetNewShamrockCollectionsInternal()
        {
            return _shamrockIdList;
        }

        public bool HasNewCollection()
        {
            return _hasNewCollection;
        }



        // Use this for initialization
        void Start()
        {
        }

        void Awake()
        {
            Instance = this;
        }

        // Update is called once per frame
        void Update()
        {
        }
    }
}
