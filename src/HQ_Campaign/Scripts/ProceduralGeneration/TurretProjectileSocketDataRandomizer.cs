/*
 * Supplies a weighted list of turret projectile settings to the base randomizer, which draws one
 * and stores it as slot data. The turret component then reads that TurretProjectileData back by
 * slot to set its mover type and shot count.
 */
using System;
using System.Collections.Generic;
using UnityEngine;
using Melbetix.Unity.ProjectileSystem;

namespace Melbetix.SuperLucky.LevelGeneration
{
    public class TurretProjectileSocketDataRandomizer : TypedSocketDataRandomizer
    {
        /// <summary>
        /// One inspector entry pairs a projectile setting with its ticket count. Entries with zero
        /// or fewer tickets are never drawn.
        /// </summary>
        [Serializable]
        protected class RandomizationData : IHaveAValueAndTicketCount
        {
            [SerializeField]
            TurretProjectileData _projectileData;

            [SerializeField]
            int _tickets;

            public object GetValue()
            {
                return _projectileData;
            }

            public int GetTickets()
            {
                return _tickets;
            }
        }

        [SerializeField]
        List<RandomizationData> _items = new List<RandomizationData>();

        protected override int GetItemCount()
        {
            return _items.Count;
        }

        protected override IHaveAValueAndTicketCount GetItem(int index)
        {
            return _items[index];
        }
    }

    /// <summary>
    /// A plain serialized pair of mover type and shot count, read only through its getters.
    /// </summary>
    [Serializable]
    public class TurretProjectileData
    {
        [SerializeField]
        ProjectileMover.ProjectileMoverType _mover;

        [SerializeField]
        int _numShots;

        public ProjectileMover.ProjectileMoverType MoverType
        {
            get { return _mover; }
        }

        public int NumShots
        {
            get { return _numShots; }
        }
    }
}
