using UnityEngine;
using Melbetix.Unity.Config;

public class DisableUnlessWeHaveAlternateBootScene : MonoBehaviour
{
    // Use this for initialization
    private void Start()
    {
        string what = null;
        if (!ConfigUtility.GetValue("bootScene", ref what) || string.IsNullOrEmpty(what))
        {
            gameObject.SetActive(false);
        }
    }
}
