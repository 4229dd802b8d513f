/*
 * Marks its GameObject to survive scene loads in Start, but only if it is a root object; parented
 * objects only log a warning.
 */
using UnityEngine;

public class DoNotDestroyOnLoad : MonoBehaviour
{
    // Use this for initialization
    private void Start()
    {
        if (transform.parent != null)
        {
            Debug.LogWarning("Can't set DontDestroyOnLoad for " + name + " because it's parented to another object.  If it's parent is set to DontDestroyOnLoad, then this behavior is fine.");
            return;
        }
        DontDestroyOnLoad(gameObject);
    }
}
