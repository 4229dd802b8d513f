using UnityEngine;

public class DoNotTrackMe : MonoBehaviour
{
    // Use this for initialization
    private void Start()
    {
    }
}
