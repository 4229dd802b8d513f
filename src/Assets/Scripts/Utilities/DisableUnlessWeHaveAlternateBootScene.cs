/*
 * Deactivates its GameObject on start unless config holds a non-empty "bootScene" value.
 */
using UnityEngine;
using Melbetix.Unity.Config;

public class DisableUnlessWeHaveAlternateBootScene : MonoBehaviour
{
    // Use this for initialization
    private void Start()
    {
        string bootScene = null;
        // Missing key and empty value both deactivate.
        if (!ConfigUtility.GetValue("bootScene", ref bootScene) || string.IsNullOrEmpty(bootScene))
        {
            gameObject.SetActive(false);
        }
    }
}
