/*
 * Plays splash effects and sounds when an object enters or leaves a liquid-like area. Entry and
 * exit notifications share one cooldown timestamp and place the splash on the area's surface
 * anchor. Each optionally posts an override sound, then plays either an override effect or the
 * size-indexed effect from the list for the area type. Effects from those lists get their particle
 * start speed from the nearest rigidbody's speed.
 */
using Melbetix.SuperLucky.Achievements;
using Melbetix.SuperLucky.Gameplay.Player;
using Melbetix.Unity.Audio;
using Melbetix.Unity.Config;
using UnityEngine;

public class Splash : MonoBehaviour
{
    /// <summary>
    /// Minimum seconds between any two splashes; enter and exit share this limit.
    /// </summary>
    public const float Cooldown = .15f;

    /// <summary>
    /// Small through Tiny (0..3) index the effect arrays in element order; None (-1) turns splashes
    /// off through the SplashSize &lt; 0 checks.
    /// </summary>
    public enum Size
    {
        None = -1,
        Small = 0,
        Medium,
        Large,
        Tiny,
    }


    /// <summary>
    /// Each array holds four names in Size order; the enter and exit lists hold the same names.
    /// </summary>
    private static string[] _waterEnterEffects = new[] { "Splash/SmallWaterSplash", "Splash/MediumWaterSplash", "Splash/LargeWaterSplash", "Splash/TinyWaterSplash" };
    private static string[] _waterExitEffects = new[] { "Splash/SmallWaterSplash", "Splash/MediumWaterSplash", "Splash/LargeWaterSplash", "Splash/TinyWaterSplash" };

    private static string[] _lavaEnterEffects = new[] { "Splash/SmallLavaSplash", "Splash/MediumLavaSplash", "Splash/LargeLavaSplash", "Splash/TinyLavaSplash" };
    private static string[] _lavaExitEffects = new[] { "Splash/SmallLavaSplash", "Splash/MediumLavaSplash", "Splash/LargeLavaSplash", "Splash/TinyLavaSplash" };


    private static string[] _tarEnterEffects = new[] { "Splash/SmallTarSplash", "Splash/MediumTarSplash", "Splash/LargeTarSplash", "Splash/TinyTarSplash" };
    private static string[] _tarExitEffects = new[] { "Splash/SmallTarSplash", "Splash/MediumTarSplash", "Splash/LargeTarSplash", "Splash/TinyTarSplash" };

    private static string[] _sandEnterEffects = new[] { "Splash/SmallSandSplash", "Splash/MediumSandSplash", "Splash/LargeSandSplash", "Splash/TinySandSplash" };
    private static string[] _sandExitEffects = new[] { "Splash/SmallSandSplash", "Splash/MediumSandSplash", "Splash/LargeSandSplash", "Splash/TinySandSplash" };

    public bool HasEnterTriggered { get; private set; }
    public bool HasExitTrigged { get; private set; }

    public Size SplashSize;

    public string SplashSoundOverride;
    public string SplashEnterEffectOverride;
    public string SplashExitEffectOverride;

    /// <summary>
    /// Starts at -Cooldown so a splash at time 0 passes the cooldown check.
    /// </summary>
    private float _lastTrigger = -Cooldown;
    private Rigidbody _body;

    /// <summary>
    /// TronTar shares the tar effects; any other type, water included, falls to the water list.
    /// </summary>
    static string[] ChooseEnterList(SplashAreaType areaType)
    {

        switch (areaType)
        {
            case SplashAreaType.Lava:
                return _lavaEnterEffects;
            case SplashAreaType.Tar:
                return _tarEnterEffects;
            case SplashAreaType.Sand:
                return _sandEnterEffects;
            case SplashAreaType.TronTar:
                return _tarEnterEffects;
            default:
                return _waterEnterEffects;
        }
    }

    static string[] ChooseExitList(SplashAreaType areaType)
    {
        switch (areaType)
        {
            case SplashAreaType.Lava:
                return _lavaExitEffects;
            case SplashAreaType.Tar:
                return _tarExitEffects;
            case SplashAreaType.Sand:
                return _sandExitEffects;
            case SplashAreaType.TronTar:
                return _tarExitEffects;
            default:
                return _waterExitEffects;
        }
    }

    /// <summary>
    /// Caches the rigidbody found above this object; while none is found, every call searches
    /// again.
    /// </summary>
    void FindBody()
    {
        if (_body == null)
        {
            _body = HelperFunctions.FindComponentUpwards<Rigidbody>(this, false);
        }
    }

    /// <summary>
    /// Returns speed in units per second, or 0 when there is no rigidbody.
    /// </summary>
    float CalculateSpeed()
    {
        FindBody();

        if (_body != null)
        {
            return _body.velocity.magnitude;
        }

        return 0f;
    }

    void PlaySplashEffect(string effectName, Vector3 splashPosition, bool ignoreEffectSound)
    {
        GameObject effect = EffectUtil.PlayEffectAt(this, effectName, splashPosition, false, ignoreEffectSound);

        if (effect != null)
        {
            ParticleSystem particle = effect.GetComponent<ParticleSystem>();

            // Emitted particles start at the body's speed, so faster entries throw particles
            // faster.
            if (particle != null) particle.startSpeed = CalculateSpeed();
        }
    }

    private Vector3 GetSplashPosition(SplashArea area)
    {
        // Without an area or an anchor, the splash falls back to the object's own position.
        if (area != null && area.WaterSurfaceAnchor != null)
        {
            // Copy the player's XZ position
            Vector3 splashPosition = transform.position;
            
            // Copy the Y position of the anchor
            splashPosition.y = area.WaterSurfaceAnchor.position.y;
            
            return splashPosition;
        }

        return transform.position;
    }

    public void NotifyEnter(SplashAreaType areaType, SplashArea area)
    {
        // Ignores splashes when the size is None or within Cooldown of the last enter or exit; for
        // example, an exit 0.1 s after an entry is dropped.
        if (SplashSize < 0 || Time.time < _lastTrigger + Cooldown) return;

        // Entering tar with a PlayerController on this same GameObject calls UnlockAchievement,
        // and it does so on every such entry that passes the cooldown.
        if (areaType == SplashAreaType.Tar && gameObject.GetComponent<PlayerController>() != null)
        {
            var achievementHandler = TypeRegistry.Resolve<IAchievementHandler>();
            // TAR
            achievementHandler.UnlockAchievement(46.ToString());

        }

        _lastTrigger = Time.time;
        
        HasEnterTriggered = true;

        Vector3 splashPosition = GetSplashPosition(area);

        bool ignoreEffectSound = false;

        // With a sound override, the sound is posted directly and the effect plays with its own
        // sound suppressed, so only one sound is heard.
        if (!string.IsNullOrEmpty(SplashSoundOverride))
        {
            MelbetixAudio.PostEventAt(SplashSoundOverride, splashPosition);
            ignoreEffectSound = true;
        }

        // An override effect skips PlaySplashEffect, so its particle speed is not set from the
        // body's speed.
        if (string.IsNullOrEmpty(SplashEnterEffectOverride))
            PlaySplashEffect(ChooseEnterList(areaType)[(int)SplashSize], splashPosition, ignoreEffectSound);
        else
            EffectUtil.PlayEffectAt(this, SplashEnterEffectOverride, splashPosition, false, ignoreEffectSound);
    }

    public void NotifyExit(SplashAreaType areaType, SplashArea area)
    {
        // Mirrors NotifyEnter, without the achievement check, and uses the same shared cooldown
        // timestamp.
        if (SplashSize < 0 || Time.time < _lastTrigger + Cooldown) return;

        _lastTrigger = Time.time;
        
        HasExitTrigged = true;
        
        Vector3 splashPosition = GetSplashPosition(area);
        
        bool ignoreEffectSound = false;
        
        if (!string.IsNullOrEmpty(SplashSoundOverride))
        {
            MelbetixAudio.PostEventAt(SplashSoundOverride, splashPosition);
            ignoreEffectSound = true;
        }

        if (string.IsNullOrEmpty(SplashExitEffectOverride))
        {
            PlaySplashEffect(ChooseExitList(areaType)[(int)SplashSize], splashPosition, ignoreEffectSound);
        }
        else
        {
            EffectUtil.PlayEffectAt(this, SplashExitEffectOverride, splashPosition, false, ignoreEffectSound);
        }
    }
}
