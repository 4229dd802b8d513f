/*
 * Moves the object to the scene root on Start, keeping its world position.
 */
using UnityEngine;

public class OrphanMe : MonoBehaviour
{
    void Start()
    {
        this.transform.parent = null;
    }
}
