/*
 * Shows a performance readout on a TextMeshPro text attached to the main camera: current FPS,
 * minimum FPS, longest frame and build id from GameConfiguration. Each number is wrapped in red
 * bold markup when it misses its target. Start parents, scales and sets up the text and keeps the
 * object across scene loads. Every Update first toggles visibility on a D-pad up press, then
 * rebuilds the string and its placement. Outside VR camera mode, height and font size follow the
 * camera's vertical field of view.
 */
using System;
using Melbetix.SuperLucky.Global;
using Melbetix.SuperLucky.Input;
using Melbetix.Unity;
using Melbetix.Unity.Audio;
using Melbetix.Unity.Config;
using Melbetix.Unity.Debug;
using TMPro;
using UnityEngine;

public class UIFPSView : MonoBehaviour
{
    private bool _showFps = true;

    #region Static
    private static UIFPSView _instance;

    public static void Initialize()
    {
        try
        {

        }
        catch (Exception ex)
        {
            DebugMelbetix.LogException(ex);
        }
    }
    #endregion

    #region Variables
    private TextMeshPro _text;
    private const string ErrorFormat = "<color=red><b>{0}</b></color>";
    #endregion

    #region Methods
    void Start()
    {
        DontDestroyOnLoad(gameObject);

        // Camera.main must exist when Start runs.
        transform.parent = Camera.main.transform;

        transform.localScale = new Vector3(.02f, .02f, .02f);
        transform.localRotation = Quaternion.identity;

        _text = gameObject.EnsureComponent<TextMeshPro>();
        _text.text = string.Empty;
        _text.textContainer.width = 100;
    }

    void Update()
    {

        // Nothing happens until Start has created the text component.
        if (_text == null)
            return;

        HandleInput();
        UpdateText();
    }


    /// <summary>
    /// Returns the input wrapped in ErrorFormat when condition is true. For example, "FPS 42.10"
    /// against a target of 60 comes back red and bold.
    /// </summary>
    string ConditionalFormatError(string input, Func<bool> condition)
    {
        if (condition())
        {
            return string.Format(ErrorFormat, input);
        }

        return input;
    }

    void UpdateText()
    {
        if (!_showFps)
        {
            _text.text = String.Empty;
            return;
        }

        string fpsPart = ConditionalFormatError($"FPS {GameConfiguration.Instance.CurrentFps:0.00}", () => GameConfiguration.Instance.CurrentFps < GameConfiguration.Instance.TargetFps);
        string fpsMinPart = ConditionalFormatError($"MIN {GameConfiguration.Instance.MinFps:0.00}", () => GameConfiguration.Instance.MinFps < GameConfiguration.Instance.TargetFps);
        // Longest frame is compared the other way: it turns red when it exceeds TargetFrameMs.
        string fpsLongestFrame = ConditionalFormatError($"MAXF {GameConfiguration.Instance.CurrentMaxFrame:0.00}", () => GameConfiguration.Instance.CurrentMaxFrame > GameConfiguration.Instance.TargetFrameMs);

        _text.text = $"{fpsPart} {fpsMinPart} {fpsLongestFrame} BUILD {GameConfiguration.Instance.BuildId}";

        float height = 0.4f;
        float factor = 1.2f;
        if (!GameConfiguration.InVrCameraMode() && Camera.main != null)
        {
            // 2·tan(fov/2) is the view height at distance 1. For a 60° field of view it is about
            // 1.155, giving a text height of about 1.105 and a font size of about 34.6; VR mode
            // keeps 0.4 and 1.2 (font 36).
            factor = 2.0f * Mathf.Tan(Mathf.Deg2Rad * Camera.main.fieldOfView / 2);
            height = factor - 0.05f;
        }

        transform.localPosition = new Vector3(0.08f, height, 2);
        _text.fontSize = 30 * factor;
    }

    private bool HandleInput()
    {
        // WasPressed toggles once per press, not on every frame the button is held.
        if (GlobalInputManager.DPadUp.WasPressed)
        {
            _showFps = !_showFps;
        }

        

        return false;
    }
    #endregion
}
