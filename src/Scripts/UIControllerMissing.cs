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
        GameObject original = ResourceLoader.Load<GameObject>("Prefabs/UI/UIControllerMissing");
        if (original == null)
        {
            DebugMelbetix.LogError("Missing UIControllerMissing Prefab!");
            return null;
        }
        GameObject gameObject = Object.Instantiate(original);
        if (gameObject != null)
        {
            UIControllerMissing component = gameObject.GetComponent<UIControllerMissing>();
            if (component != null)
            {
                component.ShowMissingHardwareText(missingController, missingHeadset);
                EffectUtil.PlayEffect(component, component.ShowScreenEffect, asPrefab: false);
            }
        }
        return gameObject;
    }

    public void Destroy()
    {
        Object.Destroy(base.gameObject);
    }

    public void ShowMissingHardwareText(bool missingController, bool missingHeadset)
    {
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
