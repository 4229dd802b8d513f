/*
 * Serializable bronze, silver and gold target times for a level's time trial.
 */
using System;

namespace Melbetix.SuperLucky.WorldMap
{
    [Serializable]
    public class TimeTrialInfo
    {
        public float BronzeTime;
        public float SilverTime;
        public float GoldTime;
    }
}
