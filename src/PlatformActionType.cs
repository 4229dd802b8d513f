// What a moving, spinning, rumbling or breaking platform is doing, sent in PlatformActionEvent.
public enum PlatformActionType
{
    OnSpawn,
    OnBeginMovement,
    OnEndMovement,
    OnBeginMovementTranslation,
    OnEndMovementTranslation,
    OnBeginMovementRotation,
    OnEndMovementRotation,
    OnReachedTarget,
    OnStop,
    OnBeginReset,
    OnEndReset,
    OnBeginRumble,
    OnEndRumble,
    OnBeginSpinning,
    OnEndSpinning,
    OnBeginFallingNoFuel,
    OnEndFallingNoFuel,
    OnFueled,
    OnBreak
}
