// Flashes a colour over the renderers under it (through a material colour property) for hits and warnings, and fades
// their alpha in or out; its Lock holds while either runs.
using Melbetix.Telemetry;
using UnityEngine;

/// <summary>
/// The flash curves are: a sine that rises and falls, a cosine that starts at full and falls, and a
/// quarter sine that rises.
/// </summary>
public enum FlashColorType
{
    SineOnSineOff,
    InstantOnSineOff,
    FadeOn
}

public class FlashColorController : MonoBehaviour
{
    public string FlashColorProperty = "_FlashColor";
    public Color Color = Color.white;
    public float Duration = 0.3f;
    [Tooltip("Flashes start at full colour and fade out, rather than fading in and out.")]
    public bool InstantOn;

    private Renderer[] _renderers;
    private bool _flashing;
    private Color _flashColor;
    private FlashColorType _flashType;
    private float _flashStart;
    private bool _fading;
    private float _alphaFrom;
    private float _alphaTo;
    private float _alphaStart;
    private float _alphaDuration;
    private bool _alphaUnscaled;
    private IObjectLock _lock;

    public IObjectLock Lock
    {
        // Made on first use; the condition is checked each time the lock is asked, so it releases
        // once both the flash and the fade have finished.
        get { return _lock ?? (_lock = new ObjectLock.ConditionalLock(() => _flashing || _fading)); }
    }

    public void FlashColor()
    {
        FlashColor(Color);
    }

    public void FlashColor(Color color)
    {
        // InstantOn picks the curve only for calls that do not name one.
        FlashColor(color, InstantOn ? FlashColorType.InstantOnSineOff : FlashColorType.SineOnSineOff);
    }

    public void FlashColor(FlashColorType type)
    {
        FlashColor(Color, type);
    }

    public void FlashColor(Color color, FlashColorType type)
    {
        _flashColor = color;
        _flashType = type;
        _flashStart = Time.time;
        _flashing = true;
        // Calling Update at once applies the t = 0 value in the same frame: no colour for
        // SineOnSineOff and FadeOn, full colour for InstantOnSineOff.
        Update();
    }

    public void FadeAlpha(float from, float to, float duration, bool unscaledTime = false)
    {
        _alphaFrom = from;
        _alphaTo = to;
        _alphaDuration = duration;
        _alphaUnscaled = unscaledTime;
        // Unscaled time keeps the fade running while timeScale is zero.
        _alphaStart = unscaledTime ? Time.unscaledTime : Time.time;
        _fading = true;
        Update();
    }

    private Renderer[] Renderers
    {
        // Cached on first use, inactive renderers included; renderers added later are never
        // reached, and destroyed ones read as null and are skipped.
        get { return _renderers ?? (_renderers = GetComponentsInChildren<Renderer>(true)); }
    }

    // The flash runs its curve over Duration (FadeOn holds the colour at the end); the fade runs from one alpha to the other.
    private void Update()
    {
        if (_flashing)
        {
            // A Duration of zero or less jumps straight to the end. Example: Duration 0.3 and 0.15
            // s elapsed give t 0.5, which is the SineOnSineOff peak, sin(π/2) = 1.
            float t = Duration > 0f ? Mathf.Clamp01((Time.time - _flashStart) / Duration) : 1f;
            float intensity = _flashType == FlashColorType.InstantOnSineOff ? Mathf.Cos(t * Mathf.PI * 0.5f)
                : _flashType == FlashColorType.FadeOn ? Mathf.Sin(t * Mathf.PI * 0.5f)
                : Mathf.Sin(t * Mathf.PI);
            foreach (Renderer r in Renderers)
            {
                if (r != null && r.material != null)
                {
                    // Lerping from clear scales alpha along with the colour; Renderer.material
                    // gives each renderer its own material copy.
                    r.material.SetColor(FlashColorProperty, Color.Lerp(Color.clear, _flashColor, intensity));
                }
            }
            // The frame that reaches t = 1 still writes the final value, so the sine-off curves
            // end cleared.
            _flashing = t < 1f;
        }
        if (_fading)
        {
            float now = _alphaUnscaled ? Time.unscaledTime : Time.time;
            float t = _alphaDuration > 0f ? Mathf.Clamp01((now - _alphaStart) / _alphaDuration) : 1f;
            foreach (Renderer r in Renderers)
            {
                if (r != null && r.material != null)
                {
                    Color color = r.material.color;
                    // Only alpha is changed; the material colour's RGB is kept.
                    color.a = Mathf.Lerp(_alphaFrom, _alphaTo, t);
                    r.material.color = color;
                }
            }
            _fading = t < 1f;
        }
    }
}
