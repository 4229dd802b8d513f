/*
 * Checks the children repeatedly through DelayedWork and calls GroupActivationMember.Remove on
 * this component once the group counts as gone. A group with no children always counts as gone.
 */
using UnityEngine;

public class DisableGroupWhenChildrenAreGone : MonoBehaviour
{
    public bool DisableWhenAnyChildrenAreGone;
    private int _previousObjectCount;

    // Use this for initialization
    private void Start()
    {
        DelayedWork.AddRepeated(new DelayedWorkAction(this, Check), 10);

        _previousObjectCount = transform.childCount;
    }

    private void Check()
    {
        bool stillHasGroupMember = false;

        if (transform.childCount > 0)
        {
            // In strict mode (DisableWhenAnyChildrenAreGone), a child count different from the
            // count recorded in Start means gone, and every child must pass IsAround. Otherwise
            // one child passing is enough.
            if (!DisableWhenAnyChildrenAreGone || transform.childCount == _previousObjectCount)
            {
                for (int i = 0; i < transform.childCount; ++i)
                {
                    if (GroupActivationMember.IsAround(transform.GetChild(i)))
                    {
                        stillHasGroupMember = true;
                        if (!DisableWhenAnyChildrenAreGone)
                        {
                            break;
                        }
                    }
                    else if (DisableWhenAnyChildrenAreGone)
                    {
                        // In strict mode a single missing child ends the group, even if earlier
                        // children passed.
                        stillHasGroupMember = false;
                        break;
                    }
                }
            }
        }

        if (!stillHasGroupMember)
        {
            GroupActivationMember.Remove(this);
        }
    }
}
