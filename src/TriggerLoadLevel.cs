using UnityEngine;

// A level's exit: when the player walks into it, the named level loads (GameModeController also loads it on completion).
public class TriggerLoadLevel : MonoBehaviour
{
    public string LoadLevelNamed;

    private void OnTriggerEnter(Collider other)
    {
        if (enabled && other.CompareTag("Player") && !string.IsNullOrEmpty(LoadLevelNamed))
        {
            GameHook.Instance.LoadScene(LoadLevelNamed, GameHook.LoadType.Progress);
        }
    }
}
