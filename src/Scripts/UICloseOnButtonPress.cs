/*
 * A popup that freezes the player while it is open and closes itself on Start, Menu or Back. Start
 * stops the player's horizontal movement, registers a control override and an input listener, and
 * scales the popup in. Update accepts a press only while this listener has focus and only after
 * MinimumDelay of unscaled time. The press plays sounds and starts DestroyMe, which shrinks the
 * popup and then destroys it. OnDestroy removes the listener and the control override.
 */
using Melbetix.SuperLucky.Gameplay.Player;
using Melbetix.SuperLucky.Global;
using Melbetix.SuperLucky.Input;
using Melbetix.Unity.Audio;
using UnityEngine;

public class UICloseOnButtonPress : MonoBehaviour
{
    public Transform ScaleTarget;

    public float ScaleDuration = 0.35f;

    public string SFXOnClick;

    public string SFXOnClickPlayer;

    public float MinimumDelay;

    public float BloopDuration = 0.35f;

    public GameObject ToBloopInAfterDelay;

    private bool _disabledInput;

    private bool _done;

    /// <summary>
    /// Uses unscaled time, so the delay still counts when Time.timeScale is zero.
    /// </summary>
    private float _spawnTime;

    private void Start()
    {
        _spawnTime = Time.unscaledTime;
        PlayerController player = PlayerController.Instance;
        if (player != null)
        {
            PlayerController.Instance.AddControlOverride(this);
            player.SetXZVelocity(Vector3.zero);
            player.SetTargetXZVelocity(Vector3.zero);
            Vector3 velocity = player.Velocity;
            // Zeroes only x and z, so the vertical component of the player's velocity is kept.
            velocity.x = (velocity.z = 0f);
            player.Velocity = velocity;
        }
        if (ScaleTarget != null)
        {
            Vector3 localScale = ScaleTarget.localScale;
            // Starts at a tenth of its size and tweens back to the scale recorded on the line
            // above.
            ScaleTarget.localScale = Vector3.one * 0.1f;
            GenericTween.ScaleTo(ScaleTarget, localScale, ScaleDuration, true, true);
        }
        if (MinimumDelay > 0f && ToBloopInAfterDelay != null)
        {
            ToBloopInAfterDelay.SetActive(false);
            // Keeps the object hidden and brings it back through BloopInButton after MinimumDelay
            // of real time.
            StaticCoroutine.DoInRealtime(BloopInButton, MinimumDelay);
        }
        GlobalInputManager.AddListener(this);
    }

    private void BloopInButton()
    {
        if (ToBloopInAfterDelay != null)
        {
            ToBloopInAfterDelay.SetActive(true);
            Vector3 localScale = ToBloopInAfterDelay.transform.localScale;
            ToBloopInAfterDelay.transform.localScale = Vector3.one * 0.001f;
            GenericTween.ScaleTo(ToBloopInAfterDelay.transform, localScale, BloopDuration, true, true);
        }
    }

    private void OnDestroy()
    {
        GlobalInputManager.RemoveListener(this);
        // The control override is removed only while the game is really running and the player
        // still exists.
        if (GameConfiguration.IsGameReallyRunning && PlayerController.Instance != null)
        {
            PlayerController.Instance.RemoveControlOverride(this);
        }
    }

    private void Update()
    {
        if (!GlobalInputManager.HasFocus(this))
        {
            return;
        }
        // With MinimumDelay 1.5 and a spawn time of 5, presses count only once unscaled time
        // passes 6.5. _done stops a second press from starting another close.
        if (_done || (MinimumDelay > 0f && !(Time.unscaledTime > _spawnTime + MinimumDelay)))
        {
            return;
        }
        if (GlobalInputManager.StartButton.WasPressed || GlobalInputManager.Menu.WasPressed || UIInputManager.Back.WasPressed)
        {
            _done = true;
            // Only a null value skips the sound; an empty string is still posted.
            if (SFXOnClick != null)
            {
                MelbetixAudio.PostEvent(SFXOnClick);
            }
            if (SFXOnClickPlayer != null)
            {
                EffectUtil.PlayEffect(PlayerController.Instance, SFXOnClickPlayer, asPrefab: true);
            }
            StartCoroutine(DestroyMe());
        }
    }

    private System.Collections.IEnumerator DestroyMe()
    {
        if (ScaleTarget != null)
        {
            GenericTween.ScaleTo(ScaleTarget, Vector3.one * 0.1f, 0.15f, true, true);
            float time = 0f;
            // Adds up Game.SystemDeltaTime until the 0.15 s shrink has finished, then destroys the
            // object.
            while (time < 0.15f)
            {
                yield return null;
                time += Game.SystemDeltaTime;
            }
        }
        Destroy(base.gameObject);
    }
}
