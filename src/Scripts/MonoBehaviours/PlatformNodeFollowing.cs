/*
 * Moves a set of transforms around a closed loop of node transforms, either continuously from game
 * time or one leg per clock major tick. Start measures every leg, including the wrap from the last
 * node back to the first, stores each leg's share of the loop length, and turns the total length
 * into a loop duration using Speed. SetSimulationTime maps a time to a fraction of the loop, finds
 * the leg holding that fraction, and lerps each platform between that leg's two nodes. In clock
 * mode, DoMajorTick tweens the simulation time from the current node's time to the next node's
 * time. Start must run first, since SetSimulationTime reads the ratios and duration it fills.
 */
using Melbetix.SuperLucky.Audio;
using System;
using System.Collections.Generic;
using UnityEngine;
using System.Linq;

public class PlatformNodeFollowing : ClockworkReceiver
{
    [Serializable]
    public class PlatformInfo
    {
        public Transform ToMove;
        public float Offset;
        /// <summary>
        /// When true, Offset is read as world units and divided by Speed to give seconds; otherwise
        /// it is already in seconds.
        /// </summary>
        public bool OffsetIsDistance;

        /// <summary>
        /// Remembers the node this platform last headed toward, so a node's effect plays once when
        /// a leg begins rather than every frame.
        /// </summary>
        [NonSerialized]
        public Transform LastTargetNode;
    }

    public List<Transform> ToFollow = new List<Transform>();
    public List<PlatformInfo> ToMove = new List<PlatformInfo>();

    public float Speed = 4.0f;
    public bool FollowRotation;
    public float TweenDuration = 0.5f;
    public bool ClockTriggered;

    private float _spawnTime;
    private float _duration;
    private float _totalDistance;
    private int _currentNode;
    private GenericTween.TweenInstance _platformTween;

    /// <summary>
    /// After Start, Ratio holds the leg's length divided by the loop length, and StartAnchor is the
    /// node the leg starts from.
    /// </summary>
    private class NodeRatio
    {
        public float Ratio;
        public Transform StartAnchor;
    }

    private List<NodeRatio> _nodeRatios = new List<NodeRatio>();

    /// <summary>
    /// Cancelling the previous tween stops two tweens driving SetSimulationTime at once. The begin
    /// event is sent now and the end event after the same duration.
    /// </summary>
    private void TweenSimulation(float fromTime, float toTime, float duration)
    {
        if (_platformTween != null)
        {
            _platformTween.IsCanceled = true;
        }

        _platformTween = GenericTween.Create(this, (t) =>
        {
            SetSimulationTime(Mathf.Lerp(fromTime, toTime, t));
        }, duration);

        _platformTween.ProgressConverter = (x) =>
        {
            return HelperFunctions.CalculateSineLerpProgress(x);
        };


        Events.SendEvent(new PlatformActionEvent(PlatformActionType.OnBeginMovement));

        HelperFunctions.DelayAction(this, () =>
        {
            Events.SendEvent(new PlatformActionEvent(PlatformActionType.OnEndMovement));
        }, duration);
    }

    protected override void Start()
    {
        base.Start();
        _spawnTime = Time.time;

                for (int i = 0; i < ToFollow.Count; ++i)
        {
            var startNode = ToFollow[i];
            var endNodeIndex = i + 1;
            // The last leg closes the loop, so three nodes give the legs 0→1, 1→2 and 2→0.
            if (endNodeIndex >= ToFollow.Count)
            {
                endNodeIndex = 0;
            }
            var endNode = ToFollow[endNodeIndex];

            float distance = (endNode.position - startNode.position).magnitude;

            var ratio = new NodeRatio();
            ratio.Ratio = distance;
            ratio.StartAnchor = startNode;

            _nodeRatios.Add(ratio);
            _totalDistance += ratio.Ratio;
        }

        for (int i = 0; i < _nodeRatios.Count; ++i)
        {
            _nodeRatios[i].Ratio /= _totalDistance;
        }

        // Example: legs of 3, 3 and 2 units give a total of 8 and ratios 0.375, 0.375 and 0.25; at
        // Speed 4 one loop takes 2 seconds.
        _duration = _totalDistance / Speed;
    }

    protected void SetSimulationTime(float time)
    {

        for (int x = 0; x < ToMove.Count; ++x)
        {
            var info = ToMove[x];
            if (info.ToMove == null)
            {
                continue;
            }
            float offset = info.Offset;

            if (info.OffsetIsDistance)
            {
                offset = offset / Speed;
            }

            // In continuous mode the spawn time is subtracted so the loop starts at node 0 when
            // Start ran; clock-driven times already count from the loop start.
            float adjustedTime = time + offset - (ClockTriggered ? 0.0f : _spawnTime);
            float lerp = adjustedTime / _duration;

            // Take the lerp mod 1 so it repeats continuously.
            float actualLerp = lerp - (float)System.Math.Truncate(lerp);
            // Truncate keeps the sign, so a lerp of -0.25 leaves -0.25, which becomes 0.75 here.
            if (actualLerp < 0.0f)
            {
                actualLerp += 1.0f;
            }



            float startRatio = 0.0f;
            for (int i = 0; i < _nodeRatios.Count; ++i)
            {
                var from = _nodeRatios[i];

                float endRatio = (startRatio + from.Ratio);
                // Example with the ratios above: 0.5 is past 0.375 but below 0.75, so it falls in
                // leg 1 at (0.5 - 0.375) / 0.375 = 1/3 of the way.
                if (actualLerp < endRatio)
                {
                    int toIndex = i + 1;

                    if (toIndex >= _nodeRatios.Count)
                    {
                        toIndex = 0;
                    }

                    var to = _nodeRatios[toIndex];


                    float inBetweenLerp = (actualLerp - startRatio) / from.Ratio;

                    Vector3 startPoint = from.StartAnchor.position;
                    Vector3 endPoint = to.StartAnchor.position;
                    if (to.StartAnchor != info.LastTargetNode)
                    {
                        info.LastTargetNode = to.StartAnchor;

                        // LastTargetNode is updated even when the platform is not visually
                        // simulated, so the effect for that node is skipped rather than played
                        // later.
                        if (HelperFunctions.ShouldVisuallySimulate(info.ToMove))
                        {
                            var effectComponent = to.StartAnchor.GetComponent<EffectForNodeFollowingPlatform>();
                            if (effectComponent != null)
                            {
                                EffectUtil.PlayEffect(info.ToMove, effectComponent.EffectToPlay, false, false);
                            }
                        }
                    }

                    info.ToMove.position = Vector3.Lerp(startPoint, endPoint, inBetweenLerp);


                    if (FollowRotation)
                    {
                        Quaternion startRot = from.StartAnchor.rotation;
                        Quaternion endRot = to.StartAnchor.rotation;

                        info.ToMove.rotation = Quaternion.Lerp(startRot, endRot, inBetweenLerp);
                    }
                    break;
                }

                startRatio = endRatio;
            }
        }



    }

    void Update()
    {
        if (!ClockTriggered)
        {
            SetSimulationTime(Time.time);
        }
    }

    protected override void DoMajorTick()
    {
        if (ClockTriggered)
        {
            int fromIndex = _currentNode;
            int toIndex = _currentNode + 1;

            if (toIndex >= _nodeRatios.Count)
            {
                toIndex = 0;
            }

            // Node times are cumulative ratios scaled by the loop duration; node 2 above starts at
            // 0.75 × 2 = 1.5 seconds.
            float startDistance = 0.0f;
            for (int x = 0; x < fromIndex; ++x)
            {
                startDistance += _nodeRatios[x].Ratio;
            }
            float startTime = (startDistance * _duration);
            float endDistance = 0.0f;

            for (int x = 0; x < toIndex; ++x)
            {
                endDistance += _nodeRatios[x].Ratio;
            }
            float endTime = (endDistance * _duration);

            // On the wrap leg the end time is 0, so adding one loop makes it 2.0 and the tween
            // moves forward; SetSimulationTime's mod 1 maps it back.
            if (endTime < startTime)
            {
                endTime += _duration;
            }

            TweenSimulation(startTime, endTime, TweenDuration);
            // The node index advances as soon as the tween starts, not when it finishes.
            _currentNode = toIndex;
        }
    }

    private void OnDrawGizmos()
    {
        // With fewer than two nodes there is no leg to draw.
        if (ToFollow.Count < 2)
        {
            return;
        }

        Gizmos.color = Color.blue;
        for (int i = 0; i < ToFollow.Count; ++i)
        {
            int next = i + 1;
            if (next >= ToFollow.Count)
            {
                next = 0;
            }
            var current = ToFollow[i];
            var node = ToFollow[next];

            if (current == null)
            {
                continue;
            }

            // Drawing gizmos also renames each node to Node_ followed by its 1-based list
            // position.
            string expectedName = "Node_" + (i + 1);
            if (current.name != expectedName)
            {
                current.name = expectedName;
            }

            if (node == null)
            {
                continue;
            }

            Gizmos.DrawLine(current.position, node.position);

        }
    }
}
