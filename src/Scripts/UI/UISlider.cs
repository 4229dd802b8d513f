/*
 * Keeps a float Value between MinValue and MaxValue and moves it either from horizontal input
 * events or from a click along the slider's collider. Start registers OnInputAttemptEvent and adds
 * the MouseCollider that OnClicked later looks up. Every value change ends in PositionSlider,
 * which places the indicator between the two marker transforms. Update runs each frame: it clears
 * the input cooldown after a quiet period, and it plays the increase or decrease effect whenever
 * Value differs from the last value that produced a sound.
 */
using UnityEngine;

using Melbetix.Events;
using Melbetix.Unity.Audio;
using Melbetix.SuperLucky.Input;

public class UISlider : Element,
    IMouseClickable
{
    public float Value = 0.0f;
    public float MinValue = 0.0f;
    public float MaxValue = 1.0f;

    [Tooltip("Interval for rounding slider value. 0 for smooth sliders.")]
    public float Rounding;

    public float SlideSpeed = 0.5f;
    public float MinDelayBetweenSounds = 0.1f;

    public string ValueIncreasedEffect;
    public string ValueDecreasedEffect;

    [Tooltip("Time from receiving input before allowing another movement (default 0 for smooth sliders)")]
    public float InputCooldown;

    [Tooltip("Resets input cooldown after this delay if we haven't received any input.")]
    public float InputCooldownResetDelay = 0.1f;

    public Transform SliderIndicator;
    public GameObject MouseClickable;
    public Transform MinPosition;
    public Transform MaxPosition;
    public bool FlipInput;
    /// <summary>
    /// The value at the last played sound, not the previous frame's value, so several quick changes
    /// within MinDelayBetweenSounds produce one effect once the delay passes.
    /// </summary>
    private float _lastValue;
    private float _lastSoundTime;
    private float _lastInputUsedTime;
    private float _lastInputTime;

    /// <summary>
    /// Nearest ancestor UIList, looked up on the first mouse enter and cached after that.
    /// </summary>
    private UIList _upwardsList;

    public void SetValue(float newValue)
    {
        this.Value = newValue;
        this.PositionSlider();
    }

    protected virtual void OnMouseEnterAttempt()
    {
        if(_upwardsList == null)
        {
            _upwardsList = HelperFunctions.FindComponentUpwards<UIList>(this.gameObject);
        }

        if (_upwardsList != null)
        {
            // Hovering asks the enclosing list to select this slider.
            _upwardsList.SendEvent(new UISelectAttemptEvent(this.gameObject));
        }
    }

    protected virtual void OnMouseExitAttempt()
    {
    }

    public void OnClicked(Vector3 mousePosition)
    {
        var camera = Melbetix.SuperLucky.Camera.UICamera.Instance.Camera;
        var ray = camera.ScreenPointToRay(mousePosition);
        var hit = new RaycastHit();

        var mouseCollider = this.GetComponent<MouseCollider>();

        if (mouseCollider.Collider.Raycast(ray, out hit, float.MaxValue))
        {
            // InverseLerp clamps to 0..1, so clicks past either marker give the end values.
            // Example: markers at x=0 and x=10, hit at x=2.7, range 0..1 gives 0.27; with Rounding
            // 0.1 that becomes 0.3.
            float lerp = Mathf.Lerp(this.MinValue, this.MaxValue, Mathf.InverseLerp(this.MinPosition.position.x, this.MaxPosition.position.x, hit.point.x));

            if (this.Rounding > 0.0f)
            {
                lerp = Mathf.Round(lerp / this.Rounding) * this.Rounding;
            }

            lerp = Mathf.Clamp(lerp, this.MinValue, this.MaxValue);

            SetValue(lerp);
        }
    }

    public void OnMouseEntered(GameObject enteredObj)
    {
        this.OnMouseEnterAttempt();
    }

    public void OnMouseExited(GameObject exitedObj)
    {
        this.OnMouseExitAttempt();
    }

    private void OnInputAttemptEvent(UIAttemptHorizontalInput e)
    {
        // Update last input time. This can be used to do an extra delay before resetting input cooldown.
        this._lastInputTime = Time.unscaledTime;

        // Example: with InputCooldown 0.2, input used at t=1.0 makes input at t=1.1 get cancelled
        // here.
        if (Time.unscaledTime < this._lastInputUsedTime + this.InputCooldown)
        {
            // Still waiting on input cooldown
            e.Cancel();
            return;
        }

        // The time of an accepted input starts the next cooldown window.
        this._lastInputUsedTime = Time.unscaledTime;

        float oldValue = this.Value;
        float input = e.Input;

        if (this.FlipInput)
        {
            input = -input;
        }

        if (this.Rounding > 0.0f)
        {
            // Smooth sliders have rounding of 0. Any value > 0 indicates that we want to round in steps.

            this.Value += Mathf.Sign(input) * this.Rounding;
            // The step is added first and the result snapped afterwards, so an off-grid value
            // lands on the grid. Example: Value 0.37, Rounding 0.25 and positive input give 0.62,
            // which snaps to 0.5.
            this.Value = Mathf.Round(Value / Rounding) * Rounding;
        }
        else
        {
            // No rounding, so calculate smooth movement.
            // (Not sure if Time.timeScale is appropriate here.)

            this.Value += input * SlideSpeed * Time.unscaledDeltaTime;
        }

        // Both branches can overshoot the range, so the result is clamped.
        this.Value = Mathf.Clamp(this.Value, this.MinValue, this.MaxValue);

        // The event is cancelled only when the value actually moved; at a limit the input is left
        // uncancelled.
        if (this.Value != oldValue)
        {
            e.Cancel();
            this.PositionSlider();
        }
    }

    private void PositionSlider()
    {
        if (this.SliderIndicator == null || this.MinPosition == null || this.MaxPosition == null)
        {
            return;
        }

        Vector3 minPos = this.MinPosition.position;
        Vector3 maxPos = this.MaxPosition.position;

        // Example: Value 0.25 in range 0..1 puts the indicator a quarter of the way from
        // MinPosition to MaxPosition.
        float time = Mathf.Clamp01((this.Value - this.MinValue) / (this.MaxValue - this.MinValue));

        this.SliderIndicator.position = Vector3.Lerp(minPos, maxPos, time);
    }

    private void Update()
    {
        // Once no input has come for InputCooldownResetDelay, both times are zeroed, so the next
        // press moves at once instead of waiting out the cooldown.
        if (Time.unscaledTime > (this._lastInputTime + this.InputCooldownResetDelay))
        {
            // Reset input cooldown
            this._lastInputTime = this._lastInputUsedTime = 0.0f;
        }

        if (this.SliderIndicator != null && this._lastValue != this.Value && Time.unscaledTime > this._lastSoundTime + this.MinDelayBetweenSounds)
        {
            this._lastSoundTime = Time.unscaledTime;
            // Direction is judged against the last sounded value, not the previous frame's value.
            EffectUtil.PlayEffect(this.SliderIndicator, (Value > _lastValue) ? ValueIncreasedEffect : ValueDecreasedEffect);


            this._lastValue = this.Value;
        }
    }

    private void Start()
    {
        Events.RegisterEventHandler<UIAttemptHorizontalInput>(this.OnInputAttemptEvent);

        this.gameObject.AddComponent<MouseCollider>();
    }
}
