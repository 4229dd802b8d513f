/*
 * Runs the target smash minigame for a boss phase. Start collects the targets mapped under
 * TargetMappingName, sorts them left to right and links each back to this controller. DoBossAction
 * starts an endless loop that applies each settings frame's face states to the targets. The first
 * target hit while running calls OnTargetHit, which stops the loop, blanks every target and calls
 * FinishAction.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using Melbetix;
using UnityEngine;

[Serializable]
public class TargetSmashMinigameControllerSettings
{
    [Serializable]
    public class Frame
    {
        /// <summary>
        /// States[j] is applied to the j-th target counted from the left after sorting.
        /// </summary>
        public List<TargetSmashTargetController.FaceState> States = new List<TargetSmashTargetController.FaceState>();
    }

    public List<Frame> Frames = new List<Frame>();
    public float FrameDelay = 1.0f;

}

public class TargetSmashMinigameController : BossPhaseAction<TargetSmashMinigameControllerSettings>
{
    public string TargetMappingName = "smash_target";

    private List<TargetSmashTargetController> Targets = new List<TargetSmashTargetController>();
    private bool _running;

    protected override void DoBossAction()
    {
        if (_running)
        {
            // Starting again while running restarts the frame cycle from the first frame.
            StopAllCoroutines();
        }
        _running = true;
        StartCoroutine(RunFrames());
    }

    private IEnumerator RunFrames()
    {
        var settings = CurrentSettings;
        while (true)
        {
            // Each frame waits FrameDelay before it applies, and a full cycle adds 0.1 s. Three
            // frames at 1 s apply at 1, 2 and 3 s, and the next cycle's first frame applies at 4.1
            // s.
            for (int i = 0; i < settings.Frames.Count; ++i)
            {
                yield return new WaitForSeconds(settings.FrameDelay);
                var frame = settings.Frames[i];
                for (int j = 0; j < frame.States.Count; ++j)
                {
                    // States beyond the number of targets are ignored. Targets beyond the number
                    // of states keep their current state.
                    if (j >= Targets.Count) break;
                    var target = Targets[j];
                    if (target != null)
                    {
                        target.SetState(frame.States[j]);
                    }
                }
            }
            yield return new WaitForSeconds(0.1f);
        }
    }

    private int TargetSorter(TargetSmashTargetController a, TargetSmashTargetController b)
    {
        // Sorts ascending by world x, which orders the targets from left to right in world space.
        return a.transform.position.x.CompareTo(b.transform.position.x);
    }

    public void OnTargetHit()
    {
        if (_running)
        {
            // Clearing _running first means further hits are ignored until the next DoBossAction.
            _running = false;
            StopAllCoroutines();

            for (int i = 0; i < Targets.Count; ++i)
            {
                var target = Targets[i];
                if (target != null)
                {
                    target.SetState(TargetSmashTargetController.FaceState.Empty);
                }
            }
            FinishAction();
        }
    }

    protected override void Start()
    {
        base.Start();
        Events.RegisterEventHandler<BossPhaseChangedEvent>(OnBossPhaseChange);

        var list = MappedTransformDictionary.GetExistingList(TargetMappingName);
        if (list != null)
        {
            for (int i = 0; i < list.Count; ++i)
            {
                var c = list[i];
                if (c == null) continue;
                var t = c.GetComponent<TargetSmashTargetController>();
                if (t == null) continue;
                if (!Targets.Contains(t))
                {
                    Targets.Add(t);
                }
            }
        }
        Targets.Sort(TargetSorter);

        for (int i = 0; i < Targets.Count; ++i)
        {
            var t = Targets[i];
            if (t == null) continue;
            t.Minigame = this;
        }
    }

    protected override void OnCancel()
    {
        StopAllCoroutines();

        for (int i = 0; i < Targets.Count; ++i)
        {
            var target = Targets[i];
            if (target != null)
            {
                target.SetState(TargetSmashTargetController.FaceState.Empty);
            }
        }
    }
}
