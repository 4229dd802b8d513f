/*
 * Spreads callback work across frames from a single lazily created scene object. Work added once
 * goes into a queue that is drained up to twenty items per frame. Repeated work goes into
 * round-robin lists, and each list runs a budgeted number of actions per frame: twenty, its whole
 * count, or a fraction of its count scaled by its step. The distance-based registration puts four
 * copies of one callback into lists with widening steps, plus a rarely run chooser that enables
 * the copy matching how far the target is from a tracked object.
 */
using System;
using UnityEngine;
using System.Collections;
using System.Collections.Generic;
using Melbetix.Unity.Debug;

public class DelayedWork : MonoBehaviour
{
    /// <summary>
    /// Round-robin list that carries a fractional run budget between calls and resumes from where
    /// the previous call stopped.
    /// </summary>
    public class CyclingWorkList
    {
        private List<DelayedWorkAction> _work = new List<DelayedWorkAction>();
        private int _currentPosition;
        /// <summary>
        /// Fractional leftover of the budget; only whole units are spent, and the rest carries over
        /// to the next call.
        /// </summary>
        private float _toUpdate = 0;

        public CyclingWorkList(int step = 1)
        {
            Step = step;
        }

        public int WorkCount
        {
            get { return _work.Count; }
        }

        public int Step { get; private set; }

        public void Add(DelayedWorkAction work)
        {
            if (work != null)
            {
                _work.Add(work);
            }
        }

        public void Update(float howManyExtra)
        {
            _toUpdate += howManyExtra;
            if (_toUpdate < 1)
            {
                return;
            }

            int toExecute = (int)_toUpdate;

            // The whole part is subtracted before capping, so budget above the list size is
            // dropped rather than saved. Example: 1.875 runs 1 and keeps 0.875; the next call adds
            // 1.875 to make 2.75, runs 2 and keeps 0.75.
            _toUpdate -= toExecute;

            // Caps the runs to the list size as it stands before any removals below.
            toExecute = Math.Min(toExecute, _work.Count);

            // The list can shrink between calls, so a stale position is reset to the start.
            if (_currentPosition >= _work.Count || _currentPosition < 0)
            {
                _currentPosition = 0;
            }

            for (int i = 0; i < toExecute; ++i)
            {
                var work = _work[_currentPosition];
                // Actions whose ValidTargetObject is false are dropped. Removal shifts the next
                // action into the current slot, so the position is not advanced, but the removal
                // still uses one unit of the budget.
                if (work.ValidTargetObject)
                {
                    try
                    {
                        if (work.IsValid)
                        {
                            work.DoWork();
                        } 
                    } 
                    catch (Exception e)
                    {
                        // A throwing action is logged and has InvalidateTargetObject called on it,
                        // and the loop moves on to the next action.
                        UnityEngine.Debug.LogException(e);
                        work.InvalidateTargetObject();
                    }

                    _currentPosition++;
                }
                else // remove it
                {
                    _work.RemoveAt(_currentPosition);
                }

                // Wraps to the start after the last action, or after the tail item is removed.
                if (_currentPosition >= _work.Count)
                {
                    _currentPosition = 0;
                }
            }
        }
    }

    /// <summary>
    /// Scales the per-frame budget of stepped lists whose step is above 1; see Update.
    /// </summary>
    public const float DefaultWorkScalar = 0.75f;

    /// <summary>
    /// Squared distance thresholds for AddDynamicallyStepped, compared against sqrMagnitude so no
    /// square root is needed. The first three correspond to 60, 90 and 180 units; anything at or
    /// beyond the third uses the slowest copy.
    /// </summary>
    public const float Step1SquareDistance = 3600f;
    public const float Step2SquareDistance = 8100f;
    public const float Step3SquareDistance = 32400f;
    public const float Step4SquareDistance = 129600f;

    /// <summary>
    /// Budget for the single queue and for the unstepped repeated list on each frame.
    /// </summary>
    public const int ActionsPerFrame = 20;

    /// <summary>
    /// Shared instance, created on the first add; SetEnabled does nothing until it exists.
    /// </summary>
    private static DelayedWork _instance;
    private float _workScalar = DefaultWorkScalar;
    private CyclingWorkList _repeatedWork = new CyclingWorkList();
    private Queue<DelayedWorkAction> _singleWork = new Queue<DelayedWorkAction>();
    /// <summary>
    /// One list per distinct step value, created on demand by FindOrCreateList.
    /// </summary>
    private List<CyclingWorkList> _steppedCyclingWork = new List<CyclingWorkList>();

    private static void EnsureInstance()
    {
        if (_instance == null)
        {
            _instance = new GameObject("_DelayedWork").AddComponent<DelayedWork>();
        }
    }

    /// <summary>
    /// Turning the component off stops Unity from calling Update, which pauses every queue and
    /// list. This method does not create the instance.
    /// </summary>
    public static void SetEnabled(bool enabled)
    {
        if (_instance == null)
        {
            return;
        }

        if (_instance.enabled != enabled)
        {
            _instance.enabled = enabled;
        }
    }

    public static void AddSingle(DelayedWorkAction work)
    {
        if (work != null)
        {
            EnsureInstance();
            _instance._singleWork.Enqueue(work);
        }
    }

    public static void AddRepeated(DelayedWorkAction work)
    {
        if (work != null)
        {
            EnsureInstance();
            _instance._repeatedWork.Add(work);
        }
    }

    /// <summary>
    /// Step values of zero or less are ignored. A step-1 list runs every action each frame; larger
    /// steps run about WorkCount * 0.75 / step actions per frame.
    /// </summary>
    public static void AddRepeated(DelayedWorkAction work, int step)
    {
        EnsureInstance();
        if (work != null && step > 0)
        {
            _instance.FindOrCreateList(step).Add(work);
        }
    }

    /// <summary>
    /// All four timed actions share one TimeReference and one callback. They sit in lists with
    /// steps 1, 2, 4 and 10, and the finder keeps exactly one of them flagged Enabled.
    /// </summary>
    public static void AddDynamicallyStepped(GameObject trackedGameObject, Component target, Action<float> workCallback)
    {
        if (workCallback != null)
        {
            DelayedTimedWorkAction.TimeReference timeReference = new DelayedTimedWorkAction.TimeReference();
            var s1 = new DelayedTimedWorkAction(target, workCallback, timeReference);
            var s2 = new DelayedTimedWorkAction(target, workCallback, timeReference);
            var s3 = new DelayedTimedWorkAction(target, workCallback, timeReference);
            var s4 = new DelayedTimedWorkAction(target, workCallback, timeReference);
            // Picks the copy by squared distance, and leaves the flags as they were if either
            // object is gone. If it is the only action in the step-300 list, it runs about once
            // every 400 frames (1 * 0.75 / 300 = 0.0025 per frame).
            var finder = new DelayedWorkAction(target, delegate ()
            {
                if ((target != null) && (trackedGameObject != null))
                {
                    Vector3 delta = trackedGameObject.transform.position - target.transform.position;
                    var dist = delta.sqrMagnitude;
                    if (dist < Step1SquareDistance)
                    {
						s1.Enabled = true;
                        s2.Enabled = false;
                        s3.Enabled = false;
                        s4.Enabled = false;
                    }
                    else if (dist < Step2SquareDistance)
                    {
						s1.Enabled = false;
                        s2.Enabled = true;
                        s3.Enabled = false;
                        s4.Enabled = false;
                    }
                    else if (dist < Step3SquareDistance)
                    {
						s1.Enabled = false;
                        s2.Enabled = false;
                        s3.Enabled = true;
                        s4.Enabled = false;
                    }
                    else
                    {
						s1.Enabled = false;
                        s2.Enabled = false;
                        s3.Enabled = false;
                        s4.Enabled = true;
                    }
                }
            });

            // Starts with the fastest copy until the finder first runs.
            s1.Enabled = true;
            s2.Enabled = false;
            s3.Enabled = false;
            s4.Enabled = false;

            DelayedWork.AddRepeated(s1, 1);
            DelayedWork.AddRepeated(s2, 2);
            DelayedWork.AddRepeated(s3, 4);
            DelayedWork.AddRepeated(s4, 10);
            DelayedWork.AddRepeated(finder, 300);
        }
    }

    /// <summary>
    /// Linear search by step. Returns null for a non-positive step, which the public caller already
    /// excludes.
    /// </summary>
    CyclingWorkList FindOrCreateList(int step)
    {
        if (step > 0)
        {
            for (int i = 0; i < _steppedCyclingWork.Count; ++i)
            {
                var list = _steppedCyclingWork[i];
                if (list.Step == step)
                {
                    return list;
                }
            }

            var newList = new CyclingWorkList(step);
            _steppedCyclingWork.Add(newList);
            return newList;
        }

        return null;
    }

    /// <summary>
    /// Dequeues one action. A null TargetObject drops it, a disabled action goes to the back to be
    /// retried later, and an enabled action runs once and is gone. Each call counts against the
    /// per-frame budget, even when it only re-queues.
    /// </summary>
    void ExecuteNextSingleWorkAction()
    {
        if (_singleWork.Count > 0)
        {
            DelayedWorkAction work = _singleWork.Dequeue();
            if (work.TargetObject != null)
            {
                if (work.Enabled)
                {
                    work.DoWork();
                }
                else
                {
                    _singleWork.Enqueue(work);
                }
            }
        }
    }

    void Start()
    {
    }

    /// <summary>
    /// Single work runs first, then the repeated list, then each stepped list in creation order.
    /// </summary>
    void Update()
    {
        //Make sure we do work first when its ready
        for (int i = 0; i < ActionsPerFrame; ++i)
        {
            ExecuteNextSingleWorkAction();
        }

        _repeatedWork.Update(ActionsPerFrame);

        for (int i = 0; i < _steppedCyclingWork.Count; ++i)
        {
            CyclingWorkList list = _steppedCyclingWork[i];
            float work;
            // Step-1 lists ignore the scalar and run their full count. Example: a step-4 list of
            // 10 actions gets 10 * 0.75 / 4 = 1.875 runs per frame, so each action runs roughly
            // every 5.3 frames.
            if (list.Step == 1)
            {
                work = list.WorkCount;
            }
            else
            {
                work = ((list.WorkCount * _workScalar) / list.Step);
            }
            list.Update(work);
        }
    }
}
