using Melbetix.SuperLucky.Global;
using UnityEngine;

// Destroys its object once it falls below the level's death plane.
public class DestroyMeBelowDeathPlane : MonoBehaviour
{
    private void Update()
    {
        if (transform.position.y < GameConfiguration.Instance.ActiveLevelSettings.DeathY)
            Destroy(gameObject);
    }
}
