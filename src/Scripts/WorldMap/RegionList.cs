/*
 * Asset that exposes a serialized array of region names through a getter-only property.
 */
using UnityEngine;

namespace Melbetix.SuperLucky.WorldMap
{
    [CreateAssetMenu]
    public class RegionList : ScriptableObject
    {
        public string[] Regions { get { return _regions; } }

        [SerializeField]
        private string[] _regions;
    }
}
