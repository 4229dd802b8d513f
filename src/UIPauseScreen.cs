using UnityEngine;

// The pause screen: while one is up, the game holds its timers and delayed work; closing it (destroying it) resumes them.
public class UIPauseScreen : MonoBehaviour
{
    public static UIPauseScreen Instance { get; private set; }

    private void Awake()
    {
        Instance = this;
    }

    private void OnDestroy()
    {
        if (Instance == this)
        {
            Instance = null;
        }
    }
}
