using UnityEngine;
using Melbetix.Events;
using Melbetix.SuperLucky.Gameplay.Player;

/// <summary>
/// Platform sinks when player lands on it, then rises again after a delay
/// </summary>
[RequireComponent(typeof(Rigidbody))]
public class PlatformSinking : LT.Platform
{
    // Movement calculated from initial height
    [SerializeField]
    private Vector3 _movement = new Vector3(0, -5.0f, 0);

    // Delay period before platform starts sinking
    [SerializeField]
    private float _sinkDelay = 2.0f;

    // How long it takes the platform to sink
    [SerializeField]
    private float _sinkDuration = 2.0f;

    // Delay period before platform rises again
    [SerializeField]
    private float _delayBeforeRising = 5.0f;

    // How long it takes for platform to rise again
    [SerializeField]
    private float _riseDuration = 1.0f;

    [SerializeField]
    private bool _canRiseAgain = true;

    // Has the platform been triggered by the player?
    private bool _triggered;

    private Vector3 _initialPos;

    private AbstractGoTween _tween;

    /// <summary>
    /// Pausing reaches only the running chain; no chain starts while paused because hits are
    /// ignored then.
    /// </summary>
    protected override void OnPauseChange(bool state)
    {
        base.OnPauseChange(state);
       
        if (_tween != null)
        {
            if (state)
            {
                _tween.pause();
            }
            else
            {
                _tween.play();
            }
        }
    }

    protected override void Start()
    {
        base.Start();
        // Both tweens target absolute positions from this start point, so repeated triggers don't
        // drift.
        _initialPos = transform.position;
        this.RegisterEventHandler<Melbetix.SuperLucky.Gameplay.Player.PlayerCollisionEvent>(OnPlayerHit, true);
    }

    private void OnPlayerHit(PlayerCollisionEvent collision)
    {
        // Has the player hit the platform?
        if (!_triggered && !Paused)
        {
            // Blocks a new chain while one runs; the completion handler clears it.
            _triggered = true;

            var chain = new GoTweenChain();
            var sinkConfig = new GoTweenConfig().position(_initialPos + _movement);
            chain.appendDelay(_sinkDelay);
            chain.append(new GoTween(transform, _sinkDuration, sinkConfig));

            // Without rising, the chain still completes and clears _triggered; a later hit only
            // waits and sinks to the same spot.
            if (_canRiseAgain)
            {
                var riseConfig = new GoTweenConfig().position(_initialPos);
                chain.appendDelay(_delayBeforeRising);
                chain.append(new GoTween(transform, _riseDuration, riseConfig));
            }

            chain.setOnCompleteHandler((tween) =>
            {
                _triggered = false;
                _tween = null;
            });
            chain.play();
            _tween = chain;
        }
    }
}
