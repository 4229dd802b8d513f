/*
 * Sends an NPC to the nearest safe zone it may enter, then holds it there facing its target. While
 * it is outside a zone and has no chosen zone, each update runs a throttled search over every
 * NpcSafeZone in the scene. The search sets the NPC's waypoint and forced target to the closest
 * zone, and the motor moves it there. Entry happens on physical collision through
 * TryEnterSafeZone. Inside a zone only rotation is driven, while animation events toggle the
 * zone's kick-from-zone flag. The zone's exit event restores speed and clears the current zone.
 */
namespace Melbetix.SuperLucky.Gameplay.Npc.Controllers
{
    using Melbetix.SuperLucky.Gameplay.Interactions;
    using UnityEngine;

    public class NpcSafeZoneLauncherController : NPCControllerElement
    {
        [SerializeField]
        private string _enterSafeZoneAnimTrigger;

        [SerializeField]
        private string _exitSafeZoneAnimTrigger;

        [SerializeField]
        private Animator _animator;

        [SerializeField]
        private AnimationEffects _animEffects;

        [SerializeField]
        private float _moveToSafeZoneSpeed = 5.0f;

        [SerializeField]
        private float _inSafeZoneRotationSpeed = 270f;

        [SerializeField]
        private float _waitTimeBetweenSafeZoneSearches = 2f;

        [SerializeField]
        private string _enableKickSafeZoneAnimEvent = "EnableKickFromZone";

        [SerializeField]
        private string _disableKickSafeZoneAnimEvent = "DisableKickFromZone";

        /// <summary>
        /// True from a successful TryEnterSafeZone until the exit event; while true the search is
        /// suspended.
        /// </summary>
        private bool _isInSafeZone;

        /// <summary>
        /// Zone picked by the last search; while null and outside a zone, each update tries to
        /// search again.
        /// </summary>
        private NpcSafeZone _currentSafeZoneTarget;
        /// <summary>
        /// Zone whose entry was last attempted by collision; it is passed as the ignored zone so
        /// searches do not pick it again.
        /// </summary>
        private NpcSafeZone _lastSafeZoneTriedToEnter;
        private NpcSafeZone _currentSafeZone;
        /// <summary>
        /// Time.time before which FindSafeZone returns at once without searching.
        /// </summary>
        private float _nextSafeZoneSearchTime;
        private NPCTargetPlayerElement _targetPlayerElement;

        private void Start()
        {
            Events.RegisterEventHandler<NpcSafeZone.ExitedSafeZoneEvent>(OnExitedSafeZoneEvent);

            if (_animEffects != null)
            {
                _animEffects.AnimationCallback += OnAnimEventCallback;
            }

            // Optional; when absent, forced targets are simply not set or cleared.
            _targetPlayerElement = GetComponent<NPCTargetPlayerElement>();
        }

        public override void DoUpdate(float deltaTime)
        {
            if (!_isInSafeZone && _currentSafeZoneTarget == null)
            {
                FindSafeZone(_lastSafeZoneTriedToEnter);
            }

            // Inside a zone with a target, the motor is bypassed and the NPC only turns toward the
            // target on the horizontal plane.
            if (_isInSafeZone && NPC.Target != null)
            {
                var targetDir = NPC.Target.transform.position - NPC.ActiveMotor.Position;
                targetDir.y = 0f;
                // Keeps the current rotation when the target is within about 0.32 units
                // horizontally (0.1 squared), avoiding a degenerate LookRotation.
                var targetRot = targetDir.sqrMagnitude > 0.1f ? Quaternion.LookRotation(targetDir, NPC.UpVector) : NPC.ActiveMotor.Rotation;
                // At the default 270 degrees per second and a 0.02 s frame, each turn is capped at
                // 5.4 degrees.
                var newRot = Quaternion.RotateTowards(NPC.ActiveMotor.Rotation, targetRot, _inSafeZoneRotationSpeed * deltaTime);
                NPC.ActiveMotor.Rotation = newRot;
            }
            else
            {
                // Runs both while travelling to a zone and while inside a zone with no target.
                NPC.ApplyMotor(deltaTime);
            }
        }

        private void OnAnimEventCallback(string eventName)
        {
            // Animation events that arrive while the NPC is not in a zone are ignored.
            if (_currentSafeZone != null)
            {
                // Case-sensitive comparison of the event name against the configured enable and
                // disable names.
                if (string.Compare(_enableKickSafeZoneAnimEvent, eventName) == 0)
                {
                    _currentSafeZone.EnableKickFromZone(true);
                }
                else if (string.Compare(_disableKickSafeZoneAnimEvent, eventName) == 0)
                {
                    _currentSafeZone.EnableKickFromZone(false);
                }
            }
        }

        private void OnExitedSafeZoneEvent(NpcSafeZone.ExitedSafeZoneEvent e)
        {
            _isInSafeZone = false;
            // Restores the travel speed that entry set to zero.
            NPC.SetTargetSpeed(_moveToSafeZoneSpeed);
            _animator.SetTrigger(_exitSafeZoneAnimTrigger);
            _currentSafeZone = null;
        }

        private void OnEnteredSafeZone(NpcSafeZone safeZone)
        {
            // Drops both the forced and the regular target so the NPC stops chasing, then halts it
            // and plays the enter animation.
            _isInSafeZone = true;

            if (_targetPlayerElement != null)
            {
                _targetPlayerElement.ForcedTarget = null;
            }
            NPC.Target = null;

            NPC.SetTargetSpeed(0f);
            _animator.SetTrigger(_enterSafeZoneAnimTrigger);
            _currentSafeZone = safeZone;

            _isInSafeZone = true;

            if (_targetPlayerElement != null)
            {
                _targetPlayerElement.ForcedTarget = null;
            }
            NPC.Target = null;

            NPC.SetTargetSpeed(0f);
            _animator.SetTrigger(_enterSafeZoneAnimTrigger);
            _currentSafeZone = safeZone;
        }

        private void OnCollisionEnter(Collision other)
        {
            // Any collision with an object carrying NpcSafeZone attempts entry, whether or not it
            // is the zone the search chose.
            var safeZone = other.gameObject.GetComponent<NpcSafeZone>();
            if (safeZone != null)
            {
                _lastSafeZoneTriedToEnter = safeZone;

                if (safeZone.TryEnterSafeZone(NPC))
                {
                    OnEnteredSafeZone(safeZone);
                }
                else
                {
                    // A refused entry clears the chosen zone, so the next allowed search picks
                    // another one and skips this one.
                    _currentSafeZoneTarget = null;
                }
            }
        }

        private void FindSafeZone(NpcSafeZone ignored)
        {
            // Throttle: with the default 2 s wait, a search at t=10 blocks further searches until
            // t=12.
            if (Time.time < _nextSafeZoneSearchTime)
            {
                return;
            }

            // Scans the whole scene each time the throttle allows a search.
            var safeZones = FindObjectsOfType<NpcSafeZone>();

            if (safeZones.Length == 0)
            {
                return;
            }

            var myPos = transform.position;
            NpcSafeZone closestSafeZone = null;
            float closestDistance = float.MaxValue;

            for (int i = 0; i < safeZones.Length; ++i)
            {
                if (ignored == safeZones[i])
                {
                    continue;
                }

                // Squared distance is enough for ordering and avoids a square root.
                float dist = (safeZones[i].transform.position - myPos).sqrMagnitude;

                // Zones that the NPC cannot currently enter are skipped, however close they are.
                if (dist < closestDistance && safeZones[i].CanEnterSafeZone(NPC))
                {
                    closestSafeZone = safeZones[i];
                    closestDistance = dist;
                }
            }

            if (closestSafeZone != null)
            {
                NPC.Waypoint = closestSafeZone.transform.position;
                if (_targetPlayerElement != null)
                {
                    _targetPlayerElement.ForcedTarget = closestSafeZone.gameObject;
                }
            }

            // Assigned even when null, so with no enterable zone the search repeats after the
            // wait.
            _currentSafeZoneTarget = closestSafeZone;

            _nextSafeZoneSearchTime = Time.time + _waitTimeBetweenSafeZoneSearches;
        }
    }
}
