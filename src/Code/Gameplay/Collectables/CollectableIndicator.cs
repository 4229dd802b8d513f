/*
 * Unity component whose Start and Update callbacks are empty, so it adds no behaviour.
 */
#region Imports

using UnityEngine;

#endregion

public class CollectableIndicator : MonoBehaviour
{
    #region Unity Callbacks

    private void Start()
    {
    }

    private void Update()
    {
    }

    #endregion
}
