/*
 * Asset describing a laser pattern as an ordered list of keyframes. Each keyframe holds the rail
 * position and Euler rotation the laser rig should reach, plus the laser and meta masks to apply
 * while it is current. The asset also stores a laser count and a flag for whether a meta mask is
 * used.
 */
using System.Collections.Generic;
using UnityEngine;

namespace Melbetix.SuperLucky.Gameplay.Obstacles.Lasers
{
    [CreateAssetMenu(fileName = "LaserSequence", menuName = "Laser Sequence")]
    public class LaserSequence : ScriptableObject
    {
        [SerializeField] private bool _hasMetaMask;
        
        [SerializeField] private List<Keyframe> _keyFrames = new List<Keyframe>();

        [SerializeField] private int _maxLasers = 1;

        public int MaxLasers => _maxLasers;
        
        public bool HasMetaMask => _hasMetaMask;

        public int KeyFrameCount => _keyFrames.Count;

        public Keyframe GetFrame(int index)
        {
            // The index must lie from 0 to KeyFrameCount - 1; the list throws otherwise.
            return _keyFrames[index];
        }
        
        [System.Serializable]
        public class Keyframe
        {
            public Keyframe()
            {
                
            }
            
            /// <summary>
            /// Copies all four serialized values into the new keyframe.
            /// </summary>
            public Keyframe(Keyframe other)
            {
                _railPosition = other._railPosition;
                _railRotation = other._railRotation;
                _laserMask = other._laserMask;
                _metaMask = other._metaMask;
            }
            
            [SerializeField] private int _laserMask;
            [SerializeField] private int _metaMask;
        
            /// <summary>
            /// The rail position is scaled per axis by the player's rail size, so values from 0 to
            /// 1 span the rail box.
            /// </summary>
            [SerializeField] private Vector3 _railPosition = Vector3.zero;
            [SerializeField] private Vector3 _railRotation = Vector3.zero;

            public Vector3 RailPosition => _railPosition;

            public Vector3 RailRotation => _railRotation;
            public int LaserMask => _laserMask;
            public int MetaMask => _metaMask;
        }
    }
}
