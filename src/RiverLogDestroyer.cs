/*
 * Destroys any object with a RiverLogMover that enters this trigger; any other collider is only
 * logged.
 */
using UnityEngine;

public class RiverLogDestroyer : MonoBehaviour
{
	void Start ()
    {
		
	}
	
	void Update ()
    {
		
	}

    private void OnTriggerEnter(Collider other)
    {
        if(other.GetComponent<RiverLogMover>() != null)
        {
            Destroy(other.gameObject);
        }
        else
        {
            Debug.Log("IM HIT!!!!!!");
        }
    }
}
