/*
 * A component with no fields whose Start and Update hooks run no code.
 */
using UnityEngine;
 
public class VanishingPlatform : MonoBehaviour
{
    void Start()
    {
    }
 
    void Update()
    {
     
    }
}
