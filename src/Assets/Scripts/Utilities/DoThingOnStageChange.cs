/*
 * Lets behaviours react when a named stage counter changes. StageCounter keeps one shared counter
 * per name in a static dictionary and creates it on first lookup. SetDirtyOnStageChange remembers
 * the last number it saw and sets Dirty when the counter differs. DoThingOnStageChange polls this
 * each Update, calls the overridable DoThing, then clears Dirty so each change fires once.
 */
using System;
using System.Collections.Generic;
using UnityEngine;

public class DoThingOnStageChange : MonoBehaviour
{
    /// <summary>
    /// Only valid after Start or a StageName change has created the tracker.
    /// </summary>
    public int StageNumber
    {
        get { return _setDirtyOnStageChange.StageNumber; }
    }

    [SerializeField]
    private string _stageName;

    private SetDirtyOnStageChange _setDirtyOnStageChange;

    public string StageName
    {
        get
        {
            return _stageName;
        }
        set
        {
            if (_stageName != value)
            {
                _stageName = value;
                // The new tracker starts fresh, so a renamed counter that is already non-zero
                // fires DoThing on the next Update.
                _setDirtyOnStageChange = new SetDirtyOnStageChange(_stageName);
            }
        }
    }

    // Use this for initialization
    protected virtual void Start()
    {
        _setDirtyOnStageChange = new SetDirtyOnStageChange(_stageName);
    }

    // Update is called once per frame
    protected virtual void Update()
    {
        if (_setDirtyOnStageChange == null)
        {
            _setDirtyOnStageChange = new SetDirtyOnStageChange(_stageName);
        }

        if (_setDirtyOnStageChange.CheckForStageChange())
        {
            _setDirtyOnStageChange.Dirty = false;
            DoThing();
        }
    }

    public virtual void DoThing()
    {
    }
}

public class StageCounter
{
    /// <summary>
    /// Names compare ignoring case, so "Intro" and "intro" share one counter.
    /// </summary>
    private static Dictionary<string, StageCounter> _stageInfoByName = new Dictionary<string, StageCounter>(StringComparer.OrdinalIgnoreCase);

    public int Number;

    public static StageCounter GetOrCreate(string name)
    {
        StageCounter stageInfo;
        if (!_stageInfoByName.TryGetValue(name, out stageInfo))
        {
            stageInfo = new StageCounter();
            _stageInfoByName.Add(name, stageInfo);
        }
        return stageInfo;
    }

    public static int GetStageNumber(string name)
    {
        var stageInfo = GetOrCreate(name);
        return stageInfo.Number;
    }

    public static void SetStageNumber(string name, int value)
    {
        var stageInfo = GetOrCreate(name);
        stageInfo.Number = value;
    }
}

public class SetDirtyOnStageChange
{
    public SetDirtyOnStageChange(string stageName)
    {
        _stageCounter = StageCounter.GetOrCreate(stageName);
    }

    public bool Dirty { get; set; }

    public string StageName { get; private set; }

    public int StageNumber
    {
        get { return _stageCounter.Number; }
    }

    private StageCounter _stageCounter;
    /// <summary>
    /// Starts at 0, so with a counter already at 2 the first check reports a change.
    /// </summary>
    private int _lastStage;

    public bool CheckForStageChange()
    {
        // Dirty stays true until the caller clears it, so later checks keep returning true even
        // with no new change.
        if (_lastStage != _stageCounter.Number)
        {
            _lastStage = _stageCounter.Number;
            Dirty = true;
        }

        return Dirty;
    }
}
