/*
 * A floating number or text label that fades out and deactivates after it appears. DoStart runs on
 * the first Start or Update after each enable; it records SpawnTime, fills in the text and makes
 * every TextMeshPro under it opaque. Update fades those meshes from _beginFadeAt to _endFadeAt
 * seconds after spawn, then deactivates the object, which plays EffectOnDisable. LateUpdate can
 * keep the label above the player.
 */
using Melbetix.SuperLucky.Gameplay.Player;
using Melbetix.Unity.Debug;
using TMPro;
using UnityEngine;

public class UICoinCount : MonoBehaviour
{
    public string EffectOnDisable;

    public bool FollowPlayer;

    public Vector3 OffsetFromPlayer = Vector3.up * 2f;

    [SerializeField]
    private UIScalingTextDisplay _text;

    [SerializeField]
    private float _beginFadeAt = 0.5f;

    [SerializeField]
    private float _endFadeAt = 1.5f;

    private TextMeshPro[] _textMeshes;

    private bool _hasStarted;

    public int AssignedNumber { get; set; }

    public string AssignedText { get; set; }

    public float SpawnTime { get; private set; }

    public void UpdateText(bool doScale = true)
    {
        if (_text != null)
        {
            // A value of zero shows as empty text, and any non-empty AssignedText replaces the
            // number either way.
            _text.Text = AssignedNumber != 0 ? string.Empty + AssignedNumber : string.Empty;
            if (!string.IsNullOrEmpty(AssignedText))
            {
                _text.Text = AssignedText;
            }
            if (doScale)
            {
                _text.DoScale();
            }
        }
        else
        {
            DebugMelbetix.LogError("NULL text!");
        }
    }

    private void DoStart()
    {
        _hasStarted = true;
        SpawnTime = Time.time;
        if (_text == null)
        {
            _text = GetComponentInChildren<UIScalingTextDisplay>();
        }
        UpdateText();
        if (_text != null)
        {
            _textMeshes = _text.GetComponentsInChildren<TextMeshPro>();
        }
        if (_textMeshes == null)
        {
            return;
        }
        foreach (TextMeshPro textMeshPro in _textMeshes)
        {
            Color color = textMeshPro.color;
            color.a = 1f;
            textMeshPro.color = color;
        }
    }

    private void OnDisable()
    {
        // Clearing the flag makes the next enable run DoStart again, which restarts the timer and
        // restores full opacity.
        _hasStarted = false;
        if (!string.IsNullOrEmpty(EffectOnDisable))
        {
            Effect.Play(EffectOnDisable, null, base.transform.position, false, false, false);
        }
    }

    protected void Start()
    {
        if (!_hasStarted)
        {
            DoStart();
        }
    }

    private void Update()
    {
        if (!_hasStarted)
        {
            DoStart();
        }
        // Before _beginFadeAt has passed, the text stays fully opaque.
        if (!(Time.time > SpawnTime + _beginFadeAt))
        {
            return;
        }
        if (Time.time > SpawnTime + _endFadeAt)
        {
            base.gameObject.SetActive(false);
            return;
        }
        foreach (TextMeshPro textMeshPro in _textMeshes)
        {
            Color opaqueColor = textMeshPro.color;
            opaqueColor.a = 1f;
            Color transparentColor = textMeshPro.color;
            transparentColor.a = 0f;
            // With begin 0.5 and end 1.5, at 1.0 s after spawn t is 0.5 and alpha is halved. Only
            // alpha changes; each mesh keeps its RGB.
            float t = (Time.time - SpawnTime - _beginFadeAt) / (_endFadeAt - _beginFadeAt);
            textMeshPro.color = Color.Lerp(opaqueColor, transparentColor, t);
        }
    }

    private void LateUpdate()
    {
        if (FollowPlayer && PlayerController.Instance != null)
        {
            // Runs in LateUpdate, after Update, and places the label at the player's animator
            // position plus the offset.
            base.transform.position = PlayerController.Instance.AnimatorPosition + OffsetFromPlayer;
        }
    }
}
