/*
 * Deactivates its GameObject at Start, or after _delay through HelperFunctions.DelayAction when
 * _delay is positive.
 */
using UnityEngine;

public class DisableOnStart : MonoBehaviour
{
    [SerializeField]
    private float _delay = 0;

    private void DisableMe()
    {
        // If this component was disabled in the meantime, the object stays active.
        if (enabled)
        {
            gameObject.SetActive(false);
        }
    }

    // Use this for initialization
    private void Start()
    {
        if (_delay > 0)
        {
            HelperFunctions.DelayAction(this, DisableMe, _delay);
        }
        else
        {
            DisableMe();
        }
    }
}
