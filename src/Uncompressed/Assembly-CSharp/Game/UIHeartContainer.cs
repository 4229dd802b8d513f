/*
 * Shows one heart slot that switches between a full and an empty heart object according to the
 * inherited On flag. Visible is set from SetVisibleOnStart before the base Start runs. Each state
 * change refreshes the hearts and calls DoEffects, and can multiply the returned effect's scale by
 * the parent's local scale.
 */
using UnityEngine;

public class UIHeartContainer : UIObjectContainer
{
    public GameObject FullHeart;
    public GameObject EmptyHeart;
    public bool SetVisibleOnStart;
    public bool InheritScaleFromParent;

    protected override void Start()
    {
        Visible = SetVisibleOnStart;
        base.Start();
    }

    protected override void OnVisibleChange()
    {
        _toShow.SetActive(Visible);
    }

    protected override void UpdateVisuals()
    {
        if (FullHeart != null)
        {
            FullHeart.SetActive(On);
        }

        if (EmptyHeart != null)
        {
            EmptyHeart.SetActive(!On);
        }
    }

    protected override void OnStateChange()
    {
        UpdateVisuals();

        GameObject effectGO = DoEffects();

        if (InheritScaleFromParent && effectGO != null && transform.parent != null)
        {
            // Multiplies per axis; for example, effect scale (1, 1, 1) under a parent at (0.5,
            // 0.5, 1) becomes (0.5, 0.5, 1).
            effectGO.transform.localScale = new Vector3(effectGO.transform.localScale.x * transform.parent.localScale.x, effectGO.transform.localScale.y * transform.parent.localScale.y, effectGO.transform.localScale.z * transform.parent.localScale.z);
        }
    }

}
