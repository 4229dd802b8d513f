/*
 * Moves an NPC in discrete hops. When CanHop allows, ApplyMotor launches the rigidbody toward a
 * point at most HopDistance away horizontally and marks it as launched. OnCollisionEnter treats
 * any contact with an upward-facing normal as a landing. A landing clears the launched flag,
 * records the landing time and schedules the next hop through the music clock. Hop and landing
 * effects, animation triggers and a looping airborne sound are started and stopped around these
 * two events. Between hops, the body only turns toward the target.
 */
using UnityEngine;

public class NPCHopperWaypointMotorElement : NPCWaypointMotor
{
    public float MinimumHopSpeed = 6;
    public float MinDelayBetweenHops = 0.35f;
    public float HopDistance = 2;
    public string HopEffect;
    public string HopEffect2;
    public string LandEffect;
    public string LandEffect2;
    public string LandEffect3;
    public string LoopingAirborneSound;

    private LoopingEffect _loopingSound;

    public float BodyLerpSpeed = 8;
    public bool InstantRotateOnHop = true;

    private bool _launched = false;
    private float _nextHop;
    /// <summary>
    /// Starts far in the past so the hop scheduled in Start does not wait on a real landing.
    /// </summary>
    private float _lastLand = -10f;
    private Collider _collider;

    public string HopTrigger;
    public string LandTrigger;

    private bool CanHop
    {
        get
        {
            // Both conditions are needed: no hop while airborne, and none before the scheduled
            // time.
            return !_launched && Time.time > _nextHop;
        }
    }
    private void SetNextHop()
    {
        // Schedules the next hop from the music clock, using the landing time plus
        // MinDelayBetweenHops and full beats.
        _nextHop = MusicClockSubscriber.TimeToNearestBeat(_lastLand + this.MinDelayBetweenHops, BeatType.Full);
    }
    private void Start()
    {
        _collider = GetComponentInChildren<Collider>();
        SetNextHop();
    }

    private void OnCollisionEnter(Collision collision)
    {
        if (_launched)
        {
            bool shouldProcess = false;

            for (int i = 0; i < collision.contacts.Length; i++)
            {
                // Only contacts whose normal points upward count as landing, so side hits while
                // airborne keep the NPC launched.
                if (collision.contacts[i].normal.y > 0)
                {
                    shouldProcess = true;
                    break;
                }
            }

            if (shouldProcess)
            {
                _launched = false;
                _lastLand = Time.time;
                SetNextHop();
                if (NPC.Visual != null)
                {
                    NPC.Visual.TriggerAnim(LandTrigger);
                }
                
                // Landing effects play only when HelperFunctions.IsVisible reports the collider as
                // visible; the animation trigger and sound stop happen regardless.
                if (_collider != null && HelperFunctions.IsVisible(_collider))
                {
                    EffectUtil.PlayEffect(this, LandEffect);
                    EffectUtil.PlayEffect(this, LandEffect2);
                    EffectUtil.PlayEffect(this, LandEffect3);
                    
                }

                if (_loopingSound != null)
                {
                    _loopingSound.Stop();
                }
                
            }

           
        }
    }

    public void DoHopEffects()
    {
        _launched = true;
        EffectUtil.PlayEffect(this, HopEffect);
        EffectUtil.PlayEffect(this, HopEffect2);

        if (NPC.Visual != null)
        {
            // Clears any pending land trigger so it cannot fire before the hop animation.
            NPC.Visual.ResetTrigger(LandTrigger);
            NPC.Visual.TriggerAnim(HopTrigger);
        }

        if (_loopingSound == null)
        {
            // Created once on the first hop and reused for every later hop.
            _loopingSound = LoopingEffect.Create(LoopingAirborneSound, transform);
        }
        _loopingSound.Play();
    }

    private void Hop(Vector3 landingPosition)
    {
        _hopTargetPosition = landingPosition;
        if (NPC.ActiveMotor.RotationEnabled && InstantRotateOnHop)
        {
            Vector3 horizontalDir = landingPosition - transform.position;
            // Skips near-zero directions, for which LookRotation would have no defined facing.
            if (horizontalDir.sqrMagnitude > 0.1f)
            {
                Quaternion quat = Quaternion.LookRotation(horizontalDir); ;
                NPC.ActiveMotor.Rotation = quat;
            }
        }
        
        
        HelperFunctions.LaunchAt(GetComponent<Rigidbody>(), landingPosition, true, MinimumHopSpeed);

        DoHopEffects();
    }

    public override void ApplyMotor(Vector3 targetPoint, float deltaTime)
    {
        Vector3 targetVector = targetPoint - transform.position;
        targetVector.y = 0;

        if (CanHop)
        {
            // Example: with the target 5 units away and HopDistance 2, the landing point is 2
            // units toward it.
            targetVector = Vector3.ClampMagnitude(targetVector, HopDistance);
            Hop(transform.position + targetVector);
        }
        else if (targetVector.sqrMagnitude > 0.1f)
        {
            // Between hops the body eases toward the target direction, covering BodyLerpSpeed *
            // deltaTime of the remaining turn each frame.
            NPC.ActiveMotor.Rotation = Quaternion.Lerp(NPC.ActiveMotor.Rotation, Quaternion.LookRotation(targetVector), BodyLerpSpeed * Time.deltaTime);
        }
    }

    private Vector3 _hopTargetPosition;


    private void OnDrawGizmosSelected()
    {
        Gizmos.DrawLine(transform.position, _hopTargetPosition);
    }
}
