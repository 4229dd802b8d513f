/*
 * Listens for the global boss phase event and, when the new phase equals TargetPhase, shakes this
 * object for RumbleDuration. It then moves the object to TargetAnchor over MoveDuration and
 * destroys it when that move ends.
 */
using UnityEngine;

public class MoveDownOnSwampMonsterPhase : MonoBehaviour
{
    public int TargetPhase = 2;
    public float MoveDuration = 3;
    public Transform TargetAnchor;
    public float RumbleDuration = 1;
    public float RumbleMagnitude = 0.1f;
    public GameObject ToDestroyOnMoveStart;
    public string FallSound;

    private void OnBossPhaseChanged(BossPhaseChangedEvent e)
    {
        if (e.NewPhase == TargetPhase && TargetAnchor != null)
        {
            // The move waits RumbleDuration so it begins when the shake tween ends.
            // ToDestroyOnMoveStart and the fall sound fire immediately, at the start of the
            // rumble.
            this.DelayAction(() =>
            {
                GenericTween.MoveTo(transform, TargetAnchor.position, MoveDuration, true, false);
                Destroy(gameObject, MoveDuration);
            }, RumbleDuration);
            Go.to(transform, RumbleDuration, new GoTweenConfig().shake(Vector3.one * RumbleMagnitude, GoShakeType.Position, 2, true));
            if (ToDestroyOnMoveStart != null)
            {
                Destroy(ToDestroyOnMoveStart);
            }
            EffectUtil.PlayEffect(this, FallSound);
        }
    }

    private void Start()
    {
        Melbetix.Unity.Events.GlobalEvents.Node.RegisterEventHandler<BossPhaseChangedEvent>(OnBossPhaseChanged);
    }
}
