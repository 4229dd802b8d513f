/*
 * Runs in edit mode too, and destroys its GameObject at once when Start runs outside play mode.
 */
using UnityEngine;

[ExecuteInEditMode]
public class DestroyOutsideOfPlayMode : MonoBehaviour
{
    // Use this for initialization
    void Start()
    {
        if (!Application.isPlaying)
        {
            DestroyImmediate(this.gameObject);
        }
    }
}
