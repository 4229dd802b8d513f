/*
 * Tracks whether this element is highlighted by recording the Selected flag of every UISelectEvent
 * it receives. The handler is registered in Awake.
 */
using UnityEngine;

public class UIStoreHighlightChanged : Element
{
    public bool IsHighlighted;

    private void OnSelectEvent(UISelectEvent e)
    {
        this.IsHighlighted = e.Selected;
    }

    private void Awake()
    {
        Events.RegisterEventHandler<UISelectEvent>(this.OnSelectEvent);
    }

    /// <summary>
    /// Returns false when FindComponentUpwards finds no UIStoreHighlightChanged for go.
    /// </summary>
    public static bool IsObjectHighlighted(GameObject go)
    {
        var storeObject = HelperFunctions.FindComponentUpwards<UIStoreHighlightChanged>(go);

        if (storeObject != null)
        {
            return storeObject.IsHighlighted;
        }
        else
        {
            return false;
        }
    }


}
