/*
 * Lets the attached rigidbody fall the first time a collider tagged "PlayerEye" or "Player" enters
 * its trigger.
 */
using UnityEngine;

public class StalagtiteFall : MonoBehaviour
{
    bool HasFallen = false;

    // Use this for initialization
    void Start()
    {

    }

    // Update is called once per frame
    void Update()
    {

    }

    void OnTriggerEnter(Collider other)
    {
        if (other.tag == "PlayerEye" || other.tag == "Player")
        {
            if (!HasFallen)
            {
                // The flag stops later trigger entries from re-applying physics settings.
                HasFallen = true;
                this.GetComponent<Rigidbody>().useGravity = true;
                this.GetComponent<Rigidbody>().isKinematic = false;
            }
        }
    }
}
