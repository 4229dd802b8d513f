/*
 * Tracks shooting gallery ammo through global events. A round start resets the count to
 * _ballCount, a cannon shot subtracts the ammo used, and a target hit adds that target's reward or
 * penalty. Every change is clamped at zero and then broadcast as AmmoAmountChangedEvent with the
 * new total, the actual change and the source target. Handlers are registered in Start and removed
 * in OnDestroy, in both cases only if the global events instance exists.
 */
namespace Melbetix.SuperLucky.Gameplay.Minigames.ShootingGallery
{
    using Unity = global::Melbetix.Unity;
    using UnityEngine;

    public class ShootingGalleryAmmoManager : MonoBehaviour
    {
        /// <summary>
        /// Ammo granted at the start of each round.
        /// </summary>
        [SerializeField]
        private int _ballCount = 15;

        private int _currentBallCount = 0;

        void Start()
        {
            if (Unity.Events.GlobalEvents.HasInstance)
            {
                // Register events
                Unity.Events.GlobalEvents.Node.RegisterEventHandler<ShootingGalleryManager.HitTargetEvent>(OnHitTargetEvent);
                Unity.Events.GlobalEvents.Node.RegisterEventHandler<ShootingGalleryManager.CannonFiredEvent>(OnCannonFiredEvent);
                Unity.Events.GlobalEvents.Node.RegisterEventHandler<ShootingGalleryManager.RoundStartEvent>(OnRoundStartEvent);
            }
        }

        void OnDestroy()
        {
            if (Unity.Events.GlobalEvents.HasInstance)
            {
                // Unregister events
                Unity.Events.GlobalEvents.Node.RemoveEventHandler<ShootingGalleryManager.HitTargetEvent>(OnHitTargetEvent);
                Unity.Events.GlobalEvents.Node.RemoveEventHandler<ShootingGalleryManager.CannonFiredEvent>(OnCannonFiredEvent);
                Unity.Events.GlobalEvents.Node.RemoveEventHandler<ShootingGalleryManager.RoundStartEvent>(OnRoundStartEvent);
            }
        }

        public int GetAmmoCount()
        {
            return _currentBallCount;
        }

        private void ChangeAmmoCountByAmount(int amount, ShootingGalleryTarget sourceTarget)
        {
            // The reported change is measured after clamping: with 3 balls and an amount of -5 the
            // count becomes 0 and the change is -3.
            var oldBallCount = _currentBallCount;
            _currentBallCount = Mathf.Max(0, _currentBallCount + amount);

            if (Unity.Events.GlobalEvents.HasInstance)
            {
                // Send ammo changed event
                Unity.Events.GlobalEvents.Node.SendExplicitEvent
                <
                ShootingGalleryManager.AmmoAmountChangedEvent
                >
                (new ShootingGalleryManager.AmmoAmountChangedEvent(_currentBallCount, _currentBallCount - oldBallCount, sourceTarget));
            }
        }

        private void OnHitTargetEvent(ShootingGalleryManager.HitTargetEvent e)
        {
            // Give/take ammo
            ShootingGalleryTarget target = e.TargetHit;
            // The chosen amount is added as it is, so a penalty lowers the ammo only if
            // BallPenalty is negative.
            var ammoAmount = target.IsPenalty ? target.BallPenalty : target.BallReward;

            ChangeAmmoCountByAmount(ammoAmount, e.TargetHit);
        }

        private void OnCannonFiredEvent(ShootingGalleryManager.CannonFiredEvent e)
        {
            // Remove ammo that were fired
            ChangeAmmoCountByAmount(-e.AmmoUsed, null);
        }

        private void OnRoundStartEvent(ShootingGalleryManager.RoundStartEvent e)
        {
            // Refresh ammo
            _currentBallCount = 0;
            ChangeAmmoCountByAmount(_ballCount, null);
        }
    }
}
