/*
 * At start, shows IfDoorExists when the scene contains an active TriggerLoadLevel and shows
 * IfDoorDoesNotExist otherwise; either target may be left unset.
 */
using UnityEngine;

public class UISetActiveIfDoorExists : MonoBehaviour
{
    public GameObject IfDoorExists;
    public GameObject IfDoorDoesNotExist;

    private void Start()
    {
        bool doorExists = FindObjectOfType<TriggerLoadLevel>() != null;

        if (IfDoorExists != null)
        {
            IfDoorExists.SetActive(doorExists);
        }

        if (IfDoorDoesNotExist != null)
        {
            IfDoorDoesNotExist.SetActive(!doorExists);
        }
    }

}
