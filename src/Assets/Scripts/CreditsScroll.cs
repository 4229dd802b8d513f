/*
 * Scrolls the credits upward each frame until the logo reaches world height zero, then shows an
 * exit prompt and waits for a progress press before loading the configured scene asynchronously.
 * Update does both jobs, and while Action4 is held it skips scrolling and progress handling alike.
 * _timesPressed counts the prompt appearing and every progress press. Loading starts on a press
 * once that count is at least one, so a press made during scrolling arms it and a second press
 * leaves early.
 */
using Melbetix.Unity.Debug;
using Melbetix.SuperLucky.Input;
using UnityEngine;

public class CreditsScroll : MonoBehaviour
{
    [SerializeField]
    private bool _scrollCredits = true;

    [SerializeField]
    private float _velocity = 2.0f;

    [SerializeField]
    private string _sceneToLoadOnExit;

    [SerializeField]
    private GameObject _exitScenePrompt;

    [SerializeField]
    public Transform _melbetixLogo;

    private int _timesPressed;

    private bool _loadingNextLevel;

    public void Awake()
    {
        if (_exitScenePrompt != null)
        {
            _exitScenePrompt.SetActive(false);
        }
    }

    public void Start()
    {
        Setup();
    }

    private void Setup()
    {
        _scrollCredits = true;
        _timesPressed = 0;
        _loadingNextLevel = false;

        Canvas canvas = GetComponentInParent<Canvas>();
        if (canvas != null)
        {
            canvas.pixelPerfect = false;
        }
    }

    private void Update()
    {
        if (GlobalInputManager.Action4.IsPressed)
        {
            return;
        }

        if (_scrollCredits)
        {
            Vector3 position = gameObject.transform.position;
            // The step is the smaller of the frame distance and the logo's distance below y 0, so
            // when the logo moves with this object it lands exactly on 0. For example, a logo at
            // -0.02 with a 0.032 step moves only 0.02 and then scrolling stops.
            float distanceFromStop = -_melbetixLogo.position.y;
            float distanceThisFrame = Time.deltaTime * _velocity;
            position.y = position.y + Mathf.Min(distanceFromStop, distanceThisFrame);
            var newPosition = new Vector3(position.x, position.y, position.z);
            gameObject.transform.position = newPosition;

            if (distanceFromStop <= distanceThisFrame)
            {
                _scrollCredits = false;
                if (_exitScenePrompt != null)
                {
                    _exitScenePrompt.SetActive(true);
                    _timesPressed++;
                }
            }
        }

        if (GlobalInputManager.IsProgressKeyDown && !_loadingNextLevel)
        {
            DebugMelbetix.LogError("Progress Pressed");
            if (_timesPressed >= 1 && !_loadingNextLevel)
            {
                // This is set before the scene-name check, so with no scene configured later
                // presses still do nothing.
                _loadingNextLevel = true;
                if (!string.IsNullOrEmpty(_sceneToLoadOnExit))
                {
                    DebugMelbetix.LogError("Loading: " + _sceneToLoadOnExit);
                    StartCoroutine(Game.LoadLevelAsync(_sceneToLoadOnExit));
                }
            }
            _timesPressed++;
        }
    }
}
