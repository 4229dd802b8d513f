/*
 * Fires an Animator dance trigger on each tick of the chosen music beat, passing the tick number
 * in an integer parameter. Nothing fires while the component is disabled or its lock is held.
 */
using UnityEngine;
using Melbetix.SuperLucky.Global;

public class DanceToBeat : Element
{
    public BeatType Beat;
    public string DanceTriggerName = "Dance";
    public string DanceTickIntName = "DanceTick";
    public Animator Animator;

    private int _danceTickPropertyID;
    private int _danceTriggerPropertyID;
    private ObjectLock _lock = new ObjectLock();
    public ObjectLock Lock { get { return _lock; } }

    void Start()
    {
        // Parameter names are hashed once here, so changing them after Start has no effect.
        _danceTickPropertyID = Animator.StringToHash(DanceTickIntName);
        _danceTriggerPropertyID = Animator.StringToHash(DanceTriggerName);
        MusicClockSubscriber.On(this).AddCallback(this, OnTick, Beat);
    }

    void OnTick(int localTick)
    {
        if (!enabled)
            return;

        if (Animator == null)
            return;

        if (Lock.IsLocked)
            return;

        if (_danceTickPropertyID != 0)
        {
            Animator.SetInteger(_danceTickPropertyID, localTick);
        }

        Animator.SetTrigger(_danceTriggerPropertyID);
    }
}
