/*
 * Serializable inclusive float interval: with Min 1 and Max 3, both 1 and 3 pass.
 */
using System;

namespace MeltaRa.Utillities
{
    [Serializable]
    public class Range
    {
        public float Min;
        public float Max;
        
        public bool WithinRange(float value)
        {
            return (Min <= value && Max >= value);
        }
    }
}
