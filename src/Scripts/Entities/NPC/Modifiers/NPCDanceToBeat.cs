/*
 * On each music beat of the chosen type, makes the NPC's visual play a dance. Before the dance is
 * triggered, the beat's local tick is written to the animator. A beat is skipped unless the NPC is
 * simulating and not waiting, has no target (unless that is allowed), is not locked, and is moving
 * slowly enough (unless moving is allowed).
 */
using UnityEngine;

public class NPCDanceToBeat : NPCModifier
{
    public BeatType Beat;
    public bool CanDanceWhileTargeting;
    public bool CanDanceWhileMoving = true;
    int _danceTickPropertyID;
    public string DanceTickIntName = "DanceTick";

    /// <summary>
    /// While this lock is held, every beat is ignored.
    /// </summary>
    ObjectLock _lock = new ObjectLock();
    public ObjectLock Lock => _lock;

    void Start()
    {
        _danceTickPropertyID = Animator.StringToHash(DanceTickIntName);
        MusicClockSubscriber.On(this).AddCallback(this, OnTick, Beat);
    }

    void OnTick(int localTick)
    {
        if (!enabled)
            return;

        if (NPC == null)
        {
            return;
        }

        if (!NPC.ShouldSimulate)
        {
            return;
        }

        if (NPC.IsWaiting)
        {
            return;
        }

        if (!CanDanceWhileTargeting && NPC.Target != null)
        {
            return;
        }

        var visualElement = NPC.Visual;
        if (visualElement == null)
        {
            return;
        }

        if (Lock.IsLocked)
        {
            return;
        }

        if (!CanDanceWhileMoving)
        {
            var body = NPC.GetComponent<Rigidbody>();
            if (body != null)
            {
                var velocity = body.velocity;
                velocity.y = 0;
                // Only horizontal speed counts here. Above 0.5 units per second the beat is
                // skipped, compared squared so that no square root is needed.
                if (velocity.sqrMagnitude > 0.5f * 0.5f)
                {
                    return;
                }
            }
        }

        var animator = visualElement.Animator;
        if (animator == null)
        {
            return;
        }
        // A zero hash is treated as meaning there is no tick parameter, so only the dance trigger
        // fires.
        if (_danceTickPropertyID != 0)
        {
            animator.SetInteger(_danceTickPropertyID, localTick);
        }
        visualElement.TriggerDance();
    }
}
