/*
 * Moves a platform back and forth between a start and an end point, pausing at each end, and
 * signals an upcoming move with warning effects and a shake. Start fixes both ends as objects
 * under the platform's parent, so the ends do not move with the platform. Simulate alternates
 * between two phases: a delay countdown and a translation that advances _progress from 0 to 1 or
 * back. _progressDirection records which way the next or current move goes. The phase changes send
 * PlatformActionEvent and the two events declared here. Music tempo can scale both phases.
 */
using UnityEngine;
using LT;
using Melbetix.Unity.Audio;
using Melbetix.Unity;
using SCEPTER;

public class PlatformMovingFallWarningEvent {
    public PlatformMovingFallWarningEvent(PlatformMoving platform) {
        Platform = platform;
    }

    public PlatformMoving Platform {
        get;
        private set;
    }
}

public class PlatformMovingRiseEvent {
    public PlatformMovingRiseEvent(PlatformMoving platform) {
        Platform = platform;
    }

    public PlatformMoving Platform {
        get;
        private set;
    }
}

/// <summary>
/// _progress runs from 0 at the start point to 1 at the end point.
/// </summary>
public class PlatformMoving : LT.Platform {

    public GameObject StartPoint;
    public GameObject EndPoint;

    public bool MusicSetsPlaybackSpeed = false;
    public bool ShakePosition;

    public float TranslationTime = 1f;

    public float ForwardDelay = 1f;
    public float BackwardDelay = 1f;

    public string UpEffect;
    public string DownEffect;
    public string FallWarningEffect;
    public string RumbleUpEffect;
    public string RumbleDownEffect;
    public float FallWarningDelay = 1f;
    public float ShakeLerpSpeed = 10f;
    public float ShakeInterval = 0.1f;
    public float FallWarningShakeRadius = 0.5f;

    private float _playbackSpeed = 1f;

    private Transform _initialPosition;
    private Transform _endPosition;
    private float _progress;
    private float _currentDelayCounter;
    private bool _progressDirection;
    /// <summary>
    /// Starts true so no warning can fire before the first delay has begun.
    /// </summary>
    private bool _warningTriggered = true;

    private Vector3 _shake;
    private float _nextShake;
    private bool _shaking;

    protected override void Start () {
        base.Start();

        GameObject go = new GameObject(name + " Start Position");
        // Without a StartPoint the platform's own position becomes the start.
        go.transform.position = StartPoint != null ? StartPoint.transform.position : transform.position;
        go.transform.parent = transform.parent;
        this._initialPosition = go.transform;
        GroupActivationMember.Remove(go);

        GameObject go2 = new GameObject(name + " End Position");
        go2.transform.position = EndPoint.transform.position;
        go2.transform.parent = transform.parent;
        this._endPosition = go2.transform;
        GroupActivationMember.Remove(go2);
    }

    protected override void OnPauseChange(bool state) {
        base.OnPauseChange(state);
    }

    protected override void Simulate(float deltaTime) {
        if (_endPosition == null) {
            return;
        }
        if (_initialPosition == null) {
            return;
        }
        if (MusicSetsPlaybackSpeed) {
            _playbackSpeed = MelbetixAudio.GetNormalizedMusicPlaybackTempo();
        }
        // A positive counter means the platform is waiting at an end; zero or below means it is
        // moving.
        if (_currentDelayCounter > 0f) {
            _currentDelayCounter -= deltaTime * _playbackSpeed;

            // Fires once per delay when the remaining time first drops below FallWarningDelay;
            // effects play only in visual range, but the flag and events are always set.
            if (!_warningTriggered && _currentDelayCounter < FallWarningDelay) {
                _warningTriggered = true;
                if (InVisualRange) {
                    EffectUtil.PlayEffect(this, FallWarningEffect, false);
                    if (_progressDirection) {
                        EffectUtil.PlayEffect(this, RumbleUpEffect, false);
                    } else {
                        EffectUtil.PlayEffect(this, RumbleDownEffect, false);
                    }
                }
                _shaking = true;
                Events.SendEvent(new PlatformMovingFallWarningEvent(this));
                Events.SendEvent(new PlatformActionEvent(PlatformActionType.OnBeginRumble));
            }

            // Time left over past zero is carried into _progress so the move does not lose it: a
            // counter of 0.05 reduced by 0.08 ends at -0.03, and forward progress grows by 0.03.
            if (_currentDelayCounter < 0f) {
                if (_progressDirection) {
                    _progress -= _currentDelayCounter;
                    if (InVisualRange) {
                        EffectUtil.PlayEffect(this, UpEffect);
                    }
                    Events.SendEvent(new PlatformMovingRiseEvent(this));
                } else {
                    _progress += _currentDelayCounter;
                    if (InVisualRange) {
                        EffectUtil.PlayEffect(this, DownEffect);
                    }
                }
                Events.SendEvent(new PlatformActionEvent(PlatformActionType.OnBeginMovement));
                Events.SendEvent(new PlatformActionEvent(PlatformActionType.OnBeginMovementTranslation));
            }
        } else {
            // Fraction of the path covered this call, for example 0.02 / 2 seconds = 0.01, scaled
            // by playback speed.
            float progress = deltaTime / TranslationTime;
            progress *= _playbackSpeed;
            if (_progressDirection) {
                _progress += progress;
                if (_progress > 1f) {
                    _warningTriggered = false;
                    // Overshoot is reflected: 1.03 becomes 0.97, and the platform turns back and
                    // waits BackwardDelay.
                    _progress = 1f - (_progress - 1f);
                    _progressDirection = false;
                    _currentDelayCounter = BackwardDelay;
                        Events.SendEvent(new PlatformActionEvent(PlatformActionType.OnEndMovement));
                        Events.SendEvent(new PlatformActionEvent(PlatformActionType.OnEndMovementTranslation));
                }
            } else {
                _progress -= progress;
                // A first call starting at 0 lands here, so the platform begins by waiting
                // ForwardDelay at the start point.
                if (_progress < 0f) {
                    _warningTriggered = false;
                    _progress = -_progress;
                    _progressDirection = true;
                    _currentDelayCounter = ForwardDelay;
                        Events.SendEvent(new PlatformActionEvent(PlatformActionType.OnEndMovement));
                        Events.SendEvent(new PlatformActionEvent(PlatformActionType.OnEndMovementTranslation));
                }
            }
        }

        float location;
        // During a delay the platform is held exactly at the end it reached, even though _progress
        // may have been reflected slightly past it.
        if (_currentDelayCounter > 0f) {
            if (_progressDirection) {
                location = 0f;
            } else {
                location = 1f;
            }
        } else {
            location = _progress;
        }
        Vector3 pos = Vector3.Lerp(_initialPosition.position, _endPosition.position, HelperFunctions.CalculateSineLerpProgress(location));

        Vector3 shakePos = Vector3.zero;
        if (ShakePosition) {
            // A new random offset within FallWarningShakeRadius is chosen every ShakeInterval
            // seconds of Time.time, but only while the warning is active and the delay has not yet
            // run out.
            if (_warningTriggered && _currentDelayCounter < FallWarningDelay && _currentDelayCounter > 0f) {

                if (Time.time > _nextShake) {
                    _nextShake = Time.time + ShakeInterval;
                    _shake = Random.insideUnitSphere * FallWarningShakeRadius;
                }
            } else {
                // Outside the warning window the offset is cleared, and OnEndRumble is sent once
                // if a rumble was started.
                _shake.Set(0, 0, 0);
                if (_shaking) {
                    _shaking = false;
                    Events.SendEvent(new PlatformActionEvent(PlatformActionType.OnEndRumble));
                }
            }
            // Interpolates from zero each call, so the applied shake is a fixed fraction of
            // _shake: with ShakeLerpSpeed 10 and a 0.02 frame it is 20 percent.
            shakePos = Vector3.Lerp(shakePos, _shake, ShakeLerpSpeed * Time.deltaTime);
        }

        SetPosition(pos + shakePos);
    }

    private void OnDrawGizmos() {
        // Draws the path in the editor only when both end objects are assigned.
        if (StartPoint != null && EndPoint != null) {
            Gizmos.DrawLine(StartPoint.transform.position, EndPoint.transform.position);
        }
    }
}
