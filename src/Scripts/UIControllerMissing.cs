/*
 * The screen shown when a controller or headset is disconnected. Show loads the prefab from
 * resources, instantiates it, picks which texts to show and plays the show effect. Destroying the
 * object plays the hide effect from OnDestroy.
 */
using Melbetix.Unity.Debug;
using Melbetix.Unity.Storage;
using UnityEngine;

public class UIControllerMissing : MonoBehaviour
{
    public GameObject NoControllerTitleText;

    public GameObject NoControllerBodyText;

    public GameObject NoHeadsetTitleText;

    public GameObject NoHeadsetBodyText;

    public string ShowScreenEffect = "peripheral_disconnected_screen_on";

    public string HideScreenEffect = "peripheral_disconnected_screen_off";

    private void Start()
    {
    }

    private void OnDestroy()
    {
        EffectUtil.PlayEffect(this, HideScreenEffect, asPrefab: false);
    }

    public static GameObject Show(bool missingController, bool missingHeadset)
    {
        // If the prefab can't be loaded, nothing is instantiated and null is returned.
        GameObject original = ResourceLoader.Load<GameObject>("Prefabs/UI/UIControllerMissing");
        if (original == null)
        {
            DebugMelbetix.LogError("Missing UIControllerMissing Prefab!");
            return null;
        }
        GameObject controllerMissingObject = Object.Instantiate(original);
        if (controllerMissingObject != null)
        {
            UIControllerMissing controllerMissing = controllerMissingObject.GetComponent<UIControllerMissing>();
            if (controllerMissing != null)
            {
                controllerMissing.ShowMissingHardwareText(missingController, missingHeadset);
                EffectUtil.PlayEffect(controllerMissing, controllerMissing.ShowScreenEffect, asPrefab: false);
            }
        }
        // The object is returned even without a UIControllerMissing component, in which case no
        // text or effect is set up.
        return controllerMissingObject;
    }

    /// <summary>
    /// Destroys the whole screen object, not just this component, so OnDestroy plays the hide
    /// effect.
    /// </summary>
    public void Destroy()
    {
        Object.Destroy(base.gameObject);
    }

    public void ShowMissingHardwareText(bool missingController, bool missingHeadset)
    {
        // The headset takes precedence: when both are missing, only the headset texts are shown.
        if (missingHeadset)
        {
            missingController = false;
        }
        if (NoControllerTitleText != null)
        {
            NoControllerTitleText.SetActive(missingController);
        }
        if (NoControllerBodyText != null)
        {
            NoControllerBodyText.SetActive(missingController);
        }
        if (NoHeadsetTitleText != null)
        {
            NoHeadsetTitleText.SetActive(missingHeadset);
        }
        if (NoHeadsetBodyText != null)
        {
            NoHeadsetBodyText.SetActive(missingHeadset);
        }
    }
}
