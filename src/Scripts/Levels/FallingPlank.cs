/*
 * Drops a plank once onto RestAnchor when a player trigger or damage interaction reaches it. Fall
 * plays a two-step tween chain on TransformToMove, and _startedFalling makes every later call a
 * no-op.
 */
#pragma warning disable

using UnityEngine;
using Melbetix.Events;
using Melbetix.SuperLucky.EditorHelpers;
using Melbetix.SuperLucky.Gameplay.Player;
using Melbetix.SuperLucky.Interactions;

public class FallingPlank : Element
{
    public float FallDuration = 2.0f;
    public Transform RestAnchor;
    public Transform TransformToMove;

    private bool _startedFalling;

    public void Fall()
    {
        if (_startedFalling == false)
        {
            _startedFalling = true;

            var chain = new GoTweenChain();
            // The chain removes itself from the tween system once finished.
            chain.autoRemoveOnComplete = true;

            // The midpoint pose splits the motion. For example, with FallDuration 2 the plank
            // eases in to the halfway position and rotation over 1 second, then eases out to the
            // anchor over the next second, so it speeds up and then settles.
            var startPos = Vector3.Lerp(TransformToMove.position, RestAnchor.position, .5f);
            var startRot = Quaternion.Slerp(TransformToMove.rotation, RestAnchor.rotation, .5f);

            chain.append(new GoTween(TransformToMove, FallDuration * .5f, new GoTweenConfig()
                .position(startPos)
                .rotation(startRot).setEaseType(GoEaseType.QuadIn)));
            chain.append(new GoTween(TransformToMove, FallDuration * .5f, new GoTweenConfig()
                .position(RestAnchor.position)
                .rotation(RestAnchor.rotation).setEaseType(GoEaseType.QuadOut)));
            chain.play();
        }
    }

    private void OnPlayerTriggerEvent(PlayerTriggerEvent e)
    {
        Fall();
    }

    private void OnPlayerStompEvent(PlayerStompEvent e)
    {
        if (e.IsTailSwipe)
        {
            Fall();
        }
    }

    private void OnDamageEvent(DamageInteractionEvent e)
    {
        Fall();
    }


    private void Start()
    {
        Events.RegisterEventHandler<PlayerTriggerEvent>(OnPlayerTriggerEvent);
        Events.RegisterEventHandler<DamageInteractionEvent>(OnDamageEvent);
    }
}
