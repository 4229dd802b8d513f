using UnityEngine;

// The door portal's sequence: when the player enters it, the level it leads to loads. The pre-level screen
// disables it while it asks the player first; enabled again with the player still inside, it loads.
public class LoadLevelSequence : MonoBehaviour
{
    public string TransitionToLevel;

    private void OnTriggerStay(Collider other)
    {
        if (enabled && other.CompareTag("Player") && !string.IsNullOrEmpty(TransitionToLevel))
        {
            GameHook.Instance.LoadScene(TransitionToLevel, GameHook.LoadType.Progress);
        }
    }
}
