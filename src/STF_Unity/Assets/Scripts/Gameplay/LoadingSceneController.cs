using UnityEngine;

public class LoadingSceneController : MonoBehaviour
{
    public int TargetLevel = 1;

    // Use this for initialization
    void Start()
    {
        Application.LoadLevelAsync(TargetLevel);
    }
}
