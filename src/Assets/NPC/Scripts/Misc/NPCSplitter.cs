/*
 * When its NPC dies, spawns SplitInto copies of SplitPrefab spread evenly on a circle around the
 * body and launches each one outward. Every spawned piece carries a splitter with one fewer split
 * remaining, so splitting repeats down a generation count. The element then disables itself and
 * plays its two effects.
 */
using Melbetix.SuperLucky.Interactions;
using UnityEngine;

using Melbetix.Unity.Debug;
using UObject = UnityEngine.Object;
using Object = UnityEngine.Object;

public class NPCSplitterElement : Element
{
    public const float SplitDuration = 1f;

    public GameObject SplitPrefab;

    public string SplitEffect1;
    public string SplitEffect2;
    public int SplitsRemaining = 1;
    public float SplitScale;
    public int SplitInto = 2;
    public float SplitRadius = 1f;
    public float MinimumSplitLaunchSpeed = 16f;
    public bool IgnoreSplitScale;

    void Start()
    {
        Events.RegisterEventHandler<NPCStateChangedEvent>(OnNPCStateChange);
    }

    void OnNPCStateChange(NPCStateChangedEvent e)
    {
        if (!enabled)
            return;

        if (e.NPC.State == NPCState.Dead)
        {
            // Pieces are spawned while splits is zero or more. SplitsRemaining 1 gives splits 0:
            // pieces still appear, but their own splitters hold 0 and produce none.
            int splits = SplitsRemaining - 1;
            if (splits >= 0)
            {
                Transform t = transform;
                Vector3 initial = t.right;
                initial.y = 0;
                // Flattening and normalising the right vector keeps the launch circle horizontal
                // even when the NPC is tilted.
                initial.Normalize();

                Vector3 scale = t.localScale * SplitScale;

                for (int i = 0; i < SplitInto; i++)
                {
                    // Pieces are spaced 360/SplitInto degrees apart around world up, one unit
                    // above the body. With SplitInto 2 and SplitRadius 1 the targets are one unit
                    // right and one unit left, each lifted by one.
                    Vector3 diff = Quaternion.AngleAxis(((float)i / (float)SplitInto) * 360f, Vector3.up) * initial * SplitRadius + Vector3.up;
                    Vector3 target = t.position + diff;

                    GameObject go = Instantiate(SplitPrefab, t.position, Quaternion.identity);
                    if (!IgnoreSplitScale)
                    {
                        go.transform.localScale = scale;
                    }
                    go.transform.parent = t.parent;

                    var splitter = go.FindComponent<NPCSplitterElement>();
                    // Settings are copied only to a newly added splitter, and only these four
                    // fields; a prefab with its own splitter keeps its values.
                    if (splitter == null)
                    {
                        splitter = go.AddComponent<NPCSplitterElement>();
                        splitter.SplitsRemaining = splits;
                        splitter.SplitScale = SplitScale;
                        splitter.SplitInto = SplitInto;
                        splitter.SplitPrefab = SplitPrefab;
                    }

                    var npc = go.FindComponent<NPCElement>();
                    if (npc != null)
                    {
                        // Colliders stay off for 0.25 seconds so the pieces do not collide with
                        // each other at the shared spawn point, and constraints are released for
                        // the length of the split.
                        npc.transform.ToggleAllColliders(false, true);
                        npc.ReleaseConstraints();

                        npc.GetComponent<Rigidbody>().LaunchAt(target, true, MinimumSplitLaunchSpeed);
                        npc.DelayAction(delegate() { npc.transform.ToggleAllColliders(true, true); }, 0.25f);

                        npc.DelayAction(npc.ReapplyConstraints, SplitDuration);
                        npc.WaitFor(SplitDuration);
                    }
                }
            }

            // Disabling ensures a later death event cannot split this NPC again, since the handler
            // returns early when not enabled.
            enabled = false;
            EffectUtil.PlayEffect(this, SplitEffect1, false, false);
            EffectUtil.PlayEffect(this, SplitEffect2, false, false);
        }
    }
}
