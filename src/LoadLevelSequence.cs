using UnityEngine;

// The door portal's sequence: when the player enters it, the level it leads to loads. The pre-level screen
// disables it while it asks the player first.
public class LoadLevelSequence : MonoBehaviour
{
    public string TransitionToLevel;

    private void OnTriggerEnter(Collider other)
    {
        if (enabled && other.CompareTag("Player") && !string.IsNullOrEmpty(TransitionToLevel))
        {
            GameHook.Instance.LoadScene(TransitionToLevel, GameHook.LoadType.Progress);
        }
    }
}
