using UnityEngine;
using Melbetix.SuperLucky;
using Melbetix.SuperLucky.Gameplay.Triggerable;

public partial class UISpecialCollectable : MonoBehaviour
{
    /// <summary>
    /// Leave this camel-cased so it matches the object name in the RainbowFairyContainer.prefab
    /// </summary>
    public const string FairyContainerName = "FairyContainer";
    public GameObject ToActivate;
    public GameObject ToDeactvate;
    public string CollectableName;
    public bool CheckLevelData = true;

    /// <summary>
    /// Indicates whether the collectable should be present based on records.
    /// </summary>
    public bool ShouldBeActive { get; private set; }

    private void OnEnable()
    {
        this.Refresh();
    }

    public static void Hacktivate()
    {
        GameObject fairyContainer = UniqueTag.GetObject(FairyContainerName);

        // This is an ugly dirty rotten terrible hack.
        if(fairyContainer != null)
        {
            if (fairyContainer.activeSelf)
            {
                fairyContainer.SendMessage("OnEnable", SendMessageOptions.DontRequireReceiver);

                foreach (Transform child in fairyContainer.transform)
                {
                    child.SendMessage("OnEnable", SendMessageOptions.DontRequireReceiver);
                }
            }
            else
            {
                fairyContainer.SetActive(true);
            }
        }


    }


    public void Bloop()
    {
        var startScale = this.ToActivate.transform.parent.localScale;
        var midScale = startScale * 2.0f;

        var spline = new GoSpline(new Vector3[] { startScale, midScale, startScale });

        Go.to(this.ToActivate.transform.parent, 0.35f, new GoTweenConfig().scalePath(spline));
    }

    /// <summary>
    /// Forcibly sets the activation state of the toActivate and toDeactivate objects.
    /// </summary>
    public void ForceState(bool state)
    {
        if (this.ToActivate != null)
        {
            this.ToActivate.SetActive(state);

            if(state == true && SpecialCollectable.LastCollected == this.CollectableName)
            {
                this.Bloop();
            }
        }

        if (this.ToDeactvate != null)
        {
            this.ToDeactvate.SetActive(!state);
        }
    }

}
