using System;
using System.Collections.Generic;
using UnityEngine;

//Track the highest/lowest stats over SOME amount of time.
public class ValueStats<T> where T:IComparable<T>
{
    //The max stats we'll keep
    public const int MaxStatsToKeep = 10;

    //How long to keep the stats around.
    public const float DurationToKeepStats = .2f;

    //The list of stats
    private Stat[] _stats;
    private int _topStatIndex = -1;
    
    //Private class that holds a stat.
    private class Stat
    {
        public T Value;
        public float TimeOfValue;

        public Stat(T value)
        {
            Value = value;
            TimeOfValue = Time.time;
        }

        public bool IsValid
        {
            get { return TimeOfValue > 0; }
        }
    }

    //Constructor
    public ValueStats()
    {
        _stats = new Stat[MaxStatsToKeep];
        for (int i = 0; i < _stats.Length; ++i)
            _stats[i] = new Stat(default(T));
    }

    //Access all the stats return
    public IEnumerable<T> Stats
    {
        get
        {
            for (int i = 0; i < _stats.Length; ++i)
            {
                var stat = _stats[i];
                if (stat.IsValid)
                    yield return stat.Value;
            }
        }
    }

    //Looks for stats that are too old - and forgets them
    public void ClearStaleStats()
    {
        for (int i = _stats.Length-1; i >=0; --i)
        {
            if (_stats[i].TimeOfValue < Time.time - DurationToKeepStats)
                _stats[i].TimeOfValue = -1;
        }
    }

    // Gets the highest stat, returns false if we don't have any valid stats.
    public bool GetHighestStat(out T value)
    {
        ClearStaleStats();

        bool foundValue = false;
        T maxStat = default(T);

        for (int i = 0; i < _stats.Length; ++i)
        {
            var stat = _stats[i];
            if (!stat.IsValid)
                continue;
            if (!foundValue || stat.Value.CompareTo(maxStat) > 0)
            {
                foundValue = true;
                maxStat = stat.Value;
            }
        }
        //Give them the results.
        if (foundValue)
        {
            value = maxStat;
            return true;
        }
        value = default(T);
        return false;
    }


    // Gets the lowest stat, returns false if we don't have any valid stats.
    public bool GetLowestStat(out T value)
    {
        ClearStaleStats();

        bool foundValue = false;
        T minStat = default(T);

        for (int i = 0; i < _stats.Length; ++i)
        {
            var stat = _stats[i];
            if (!stat.IsValid)
                continue;
            if (!foundValue || stat.Value.CompareTo(minStat) < 0)
            {
                foundValue = true;
                minStat = stat.Value;
            }
        }
        //Give them the results.
        if (foundValue)
        {
            value = minStat;
            return true;
        }
        value = default(T);
        return false;
    }

    //Add a stat.
    public void TrackStat(T value)
    {
        if (value != null)
        {
            //Only add if the number is real!
            if (++_topStatIndex >= _stats.Length)
                _topStatIndex = 0;
            var stat = _stats[_topStatIndex];
            stat.Value = value;
            stat.TimeOfValue = Time.time;
        }
    }

}
