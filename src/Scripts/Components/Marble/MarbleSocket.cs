/*
 * Captures a physics marble that enters this object's trigger, pulls it into a seat next to the
 * socket point, holds it there and then releases it. The trigger callbacks pick the marble and
 * make it kinematic. Update then slides it toward the seat each frame until it is close enough to
 * snap into place and be marked socketed. After the activation delay, or on a jump press when
 * manual release is set, HandleAction frees the marble, launches it along the socket's forward
 * axis and fires the activation trigger. Shared triggers and a signal report each enter, exit and
 * activation.
 */
namespace Melbetix.SuperLucky.Gameplay.Minigames.Marble
{
    using Melbetix.SuperLucky;
    using Melbetix.SuperLucky.Effects;
    using Melbetix.SuperLucky.EditorHelpers;
    using Melbetix.SuperLucky.Gameplay;
    using Melbetix.SuperLucky.Gameplay.Minigames.Marble;
    using Melbetix.SuperLucky.Gameplay.Player;
    using Melbetix.Unity.Events;
    using UnityEngine;

    public class MarbleSocket : MonoBehaviour
    {
        /// <summary>
        /// Seconds a seated marble must wait before it can be released; it is compared against
        /// Time.time.
        /// </summary>
        private const float DefaultActivationDelay = 0.5f;

        /// <summary>
        /// Pull speed in units per second, scaled by Time.deltaTime in Update.
        /// </summary>
        private const float DefaultMoveSpeed = 10;

        /// <summary>
        /// The marble snaps into the seat within this distance, compared squared (0.01).
        /// </summary>
        private const float DefaultClosingDistance = 0.1f;

        /// <summary>
        /// Seconds after a release during which TestMarbleCollision ignores every marble.
        /// </summary>
        private const float DefaultCooldown = 0.25f;

        /// <summary>
        /// Added to the marble's radius to give the capture range around the socket point.
        /// </summary>
        [SerializeField]
        private float _socketRadius = 0.5f;

        [SerializeField]
        private float _marbleLaunchVelocity = 10;

        /// <summary>
        /// When set, release also needs a jump press once the delay has passed.
        /// </summary>
        [SerializeField]
        private bool _manualRelease;

        /// <summary>
        /// When set, the socket ignores marbles once it has been used, and the visuals swap.
        /// </summary>
        [SerializeField]
        private bool _onlyOneUse;

        /// <summary>
        /// When set, the marble stays seated and kinematic after activation and is not launched.
        /// </summary>
        [SerializeField]
        private bool _isPermanentLock;

        [SerializeField]
        private Transform _socketPosition;

        [SerializeField]
        private EffectData _marbleSocketEffect;

        [SerializeField]
        private EffectData _socketActivateEffect;

        [SerializeField]
        private GameObject _unusedVisual;

        [SerializeField]
        private GameObject _usedVisual;

        [SharedTrigger(VisualLinkType.Trigger, true)]
        [SerializeField]
        private string _activationTrigger;

        [SharedTrigger(VisualLinkType.Trigger, true)]
        [SerializeField]
        private string _marbleEnterTrigger;

        [SharedTrigger(VisualLinkType.Trigger, true)]
        [SerializeField]
        private string _marbleExitTrigger;

        [SharedTrigger(VisualLinkType.Signal, true)]
        [SerializeField]
        private string _marbleSocketedSignal;

        private bool _used;

        private MarbleController _marble;

        private float _activationDelay = DefaultActivationDelay;

        private bool _socketed;

        private float _socketBeginTime;

        private float _cooldownEndTime;

        /// <summary>
        /// The seat is held in this transform's local space so it follows the socket if it moves;
        /// with no socket point it stays zero, which is this object's origin.
        /// </summary>
        private Vector3 _socketLocalPosition;

        private void SetSocketed(bool state)
        {
            // Acting only on a change makes the triggers, the signal and the effect fire once per
            // transition.
            if (_socketed != state)
            {
                Debug.Log($"Socketed: {state}");
                SharedTrigger.Send(this, state ? _marbleEnterTrigger : _marbleExitTrigger, gameObject, ClockworkTriggerType.Manual);
                SharedTrigger.SendSignal(this, _marbleSocketedSignal, state ? 1f : 0f, gameObject);

                _socketed = state;
                if (state)
                {
                    _socketBeginTime = Time.time;
                    if (_marbleSocketEffect != null)
                    {
                        _marbleSocketEffect.DoEffects((_socketPosition ?? transform).position, transform.rotation, true);
                    }
                }

                if (_marble != null)
                {
                    // While seated the body is kinematic so physics cannot push it out; leaving
                    // the seat hands it back to physics.
                    _marble.Body.isKinematic = state;
                }
            }
        }

        private void SetUsed(bool state)
        {
            if (_used != state)
            {
                _used = state;
                if (_usedVisual != null)
                {
                    // The used visual shows only on a single-use socket that has been used;
                    // otherwise the unused visual stays on.
                    _usedVisual.SetActive(_used && _onlyOneUse);
                }

                if (_unusedVisual != null)
                {
                    _unusedVisual.SetActive(!_used || !_onlyOneUse);
                }
            }
        }

        private void TestMarbleCollision(Collider hitCollider)
        {
            if (_used && _onlyOneUse)
            {
                return;
            }

            if (Time.time < _cooldownEndTime)
            {
                return;
            }

            Rigidbody rb = hitCollider.attachedRigidbody;
            if (rb == null)
            {
                return;
            }

            MarbleController m = rb.GetComponent<MarbleController>();
            if (m == null || !m.GetIsValid())
            {
                return;
            }

            // Squared distances avoid a square root. Example: a marble radius of 0.25 plus 0.5
            // gives 0.75, which is compared as 0.5625.
            float radius = m.Radius + _socketRadius;
            radius *= radius;

            // Without a socket point there is no range check, so any valid marble touching the
            // trigger is taken.
            if (_socketPosition != null)
            {
                if ((_socketPosition.position - m.transform.position).sqrMagnitude > radius)
                {
                    return;
                }
            }

            // Each call that passes the checks takes this marble, so the latest marble to pass
            // replaces any earlier one.
            _marble = m;
            _marble.Body.isKinematic = true;

            if (_socketPosition != null)
            {
                // The seat sits one marble radius out along the forward axis, so the marble's
                // surface rests on the socket point.
                _socketLocalPosition = transform.InverseTransformPoint(_socketPosition.position + (_socketPosition.forward * _marble.Radius));
            }
        }

        private void OnTriggerEnter(Collider hitCollider)
        {
            this.TestMarbleCollision(hitCollider);
        }

        /// <summary>
        /// Retesting while the marble overlaps catches one that entered during the cooldown or
        /// outside the range.
        /// </summary>
        private void OnTriggerStay(Collider hitCollider)
        {
            this.TestMarbleCollision(hitCollider);
        }

        private void HandleAction()
        {
            // The cooldown starts first so that the marble, which still overlaps the trigger, is
            // not caught again on the next physics step.
            _cooldownEndTime = Time.time + DefaultCooldown;

            if (!_isPermanentLock)
            {
                this.SetSocketed(false);
            }

            this.SetUsed(true);

            MarbleController m = _marble;
            _marble = null;

            // With a permanent lock, _marble is still cleared, so Update stops and the marble
            // stays kinematic in its seat.
            if (_socketPosition != null && !_isPermanentLock)
            {
                m.NotifyLaunch();
                // VelocityChange adds the velocity directly, whatever the marble's mass.
                m.Body.AddForce(_socketPosition.forward * _marbleLaunchVelocity, ForceMode.VelocityChange);
            }

            SharedTrigger.Send(this, _activationTrigger, gameObject, ClockworkTriggerType.Manual);

            if (_socketActivateEffect != null)
            {
                Transform position = _socketPosition ?? this.transform;
                _socketActivateEffect.DoEffects(position.position, transform.rotation, true);
            }
        }

        private void Update()
        {
            // Update does nothing with no marble, or once a single-use socket is spent.
            if (_marble == null || (_used && _onlyOneUse))
            {
                return;
            }

            if (_socketed)
            {
                if (Time.time > _socketBeginTime + _activationDelay)
                {
                    if (!_manualRelease || PlayerController.Instance.Input.JumpDown)
                    {
                        this.HandleAction();
                    }
                }

                return;
            }

            Vector3 marblePosition = _marble.transform.position;
            // The target is recomputed every frame so that it follows the socket.
            Vector3 targetPosition = this.transform.TransformPoint(_socketLocalPosition);

            marblePosition = Vector3.MoveTowards(marblePosition, targetPosition, DefaultMoveSpeed * Time.deltaTime);

            // The test uses the position after the step, so the marble snaps as soon as it comes
            // within 0.1 of the seat.
            if ((marblePosition - targetPosition).sqrMagnitude < (DefaultClosingDistance * DefaultClosingDistance))
            {
                this.SetSocketed(true);

                _marble.transform.position = targetPosition;
            }
            else
            {
                _marble.transform.position = marblePosition;
            }
        }

        private void OnDrawGizmos()
        {
            VisualLinkManager.DrawOutputTrigger(this._activationTrigger, this);
            VisualLinkManager.DrawOutputTrigger(this._marbleEnterTrigger, this);
            VisualLinkManager.DrawOutputTrigger(this._marbleExitTrigger, this);
            VisualLinkManager.DrawOutputSignal(this._marbleSocketedSignal, this);
        }

        private void OnDrawGizmosSelected()
        {
            // The arc preview is skipped when there is no socket point or the launch velocity is
            // negative.
            if (_marbleLaunchVelocity < 0F || _socketPosition == null)
            {
                return;
            }

            Vector3 velocity = _socketPosition.forward * _marbleLaunchVelocity;
            Vector3 position = this._socketPosition.position;

            // Previews 30 steps of 0.05 s (1.5 s of flight), adding gravity to the velocity before
            // each position step.
            for (int i = 0; i < 30; ++i)
            {
                velocity += Physics.gravity * 0.05f;
                Vector3 newPosition = position + velocity * 0.05f;

                Gizmos.DrawLine(position, newPosition);
                position = newPosition;
            }
        }
    }
}
