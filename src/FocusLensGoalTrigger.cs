/*
 * Sends TriggerToSend through SharedTrigger, with this object as the source, when a beam enters
 * this trigger.
 */
using UnityEngine;
using Melbetix.Unity.Events;

public class FocusLenseGoal : MonoBehaviour
{
    public GameObject finalBeam;

    public bool UseSpecificBeam;

    public string TriggerToSend;

    // Use this for initialization
    void Start ()
    {
		
	}
	
	// Update is called once per frame
	void Update ()
    {
		
	}

    private void OnTriggerEnter(Collider c)
    {
        // With UseSpecificBeam set, only finalBeam counts, and other beams do nothing because the
        // else branch requires the flag to be false; without it, any object carrying FocusLensBeam
        // counts.
        if (c.gameObject == finalBeam && UseSpecificBeam == true)
        {
            SharedTrigger.Send(this, TriggerToSend, gameObject, ClockworkTriggerType.Manual);
        }
        else if (UseSpecificBeam == false && c.gameObject.GetComponent<FocusLensBeam>())
        {
            SharedTrigger.Send(this, TriggerToSend, gameObject, ClockworkTriggerType.Manual);
        }
    }

}
