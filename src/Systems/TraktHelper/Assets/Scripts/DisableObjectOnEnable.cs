/*
 * Deactivates the assigned ToDisable object each time this component is enabled.
 */
using UnityEngine;

public class DisableObjectOnEnable : MonoBehaviour
{
    public GameObject ToDisable;

    private void OnEnable()
    {
        if (ToDisable != null)
        {
            ToDisable.SetActive(false);
        }
    }
}
