/*
 * Switches the assigned SelfBeam on when a collider carrying FocusLensBeam, other than SelfBeam
 * itself, enters this trigger, and off when such a collider exits; SelfBeam starts inactive.
 */
using Melbetix.Unity.Events;
using UnityEngine;

public class FocusLensTrigger : MonoBehaviour
{
    public GameObject SelfBeam;

    // Use this for initialization
    void Start ()
    {
        SelfBeam.SetActive(false);
	}
	
	// Update is called once per frame
	void Update ()
    {
		
	}

    private void OnTriggerEnter(Collider c)
    {
        // Excluding SelfBeam keeps the lens's own beam from toggling itself.
        if (c.gameObject.GetComponent<FocusLensBeam>() != null && c.gameObject != SelfBeam)
        {
            SelfBeam.SetActive(true);
        }
    }


    private void OnTriggerExit(Collider c)
    {
        if (c.gameObject.GetComponent<FocusLensBeam>() != null && c.gameObject != SelfBeam)
        {
            SelfBeam.SetActive(false);
        }
    }

}
