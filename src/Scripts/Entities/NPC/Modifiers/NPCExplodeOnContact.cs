/*
 * Makes an NPC or object explode once, on contact, a swipe, a ball hit, a stun or death. The
 * explosion deals damage, plays an effect and then kills or destroys its owner. All of these
 * triggers funnel into Splode, which fires only once and only after a safety delay. Player contact
 * from above, or a swipe, clears _damagesPlayer so the blast spares the player. Contact from above
 * can also pay out a defuse reward.
 */
using Melbetix;
using Melbetix.Events;
using Melbetix.SuperLucky.Achievements;
using Melbetix.SuperLucky.Gameplay.Pickups;
using Melbetix.SuperLucky.Gameplay.Player;
using Melbetix.SuperLucky.Interactions;
using Melbetix.SuperLucky.Records;
using Melbetix.Unity.Config;
using UnityEngine;

public class NPCExplodeOnContact : NPCModifier
{
    public bool Primed = true;
    public bool ProjectilePunchAsDeath;
    public bool ExplodeOnBallContact = true;
    public bool OnlyExplodeOnPlayerContact;
    public bool CanBeJumpedOnToDiffuse;
    public float DamageRadius = 2.0f;
    public float YOffsetForDiffuse = -0.1f;
    public string SplodeEffect;
    public string DiffusedSplodeEffect;
    public float SafetyDelay;
    public bool EmitDamage;
    public PickupSpawnData PlayerDefuseReward;

    /// <summary>
    /// This is cleared by defusing or swiping and is never set back. Splode reads it to choose both
    /// who is damaged and which effect plays.
    /// </summary>
    bool _damagesPlayer = true;

    bool _triggered;
    float _vulnerableTime;

    Vector3 _initialVelocity;

    /// <summary>
    /// When set, the reward is limited to one per shooter as well as one per exploding object.
    /// </summary>
    bool _gaveReward;
    NPCShooterController _shooterSource;

    public void SetShooterSource(NPCShooterController source)
    {
        _shooterSource = source;
    }

    void DoDefuseReward()
    {
        if (PlayerDefuseReward == null || _gaveReward)
            return;

        // The flag is set before the shooter check, so a reward the shooter refuses is never
        // retried.
        _gaveReward = true;
        if (_shooterSource != null)
        {
            if (_shooterSource.HasGivenProjectileReward)
            {
                return;
            }

            _shooterSource.SetHasGivenProjectileReward();
        }

        PlayerDefuseReward.DoEffect(transform.position, Quaternion.identity);
    }

    void Splode(GameObject hitObject = null, bool shouldDefuse = false)
    {
        if (_triggered)
            return;

        // Start sets _vulnerableTime to the start time plus SafetyDelay. Calls made before then
        // are dropped, not queued.
        if (Time.time < _vulnerableTime)
            return;

        // An unprimed object ignores every trigger and stays untriggered, so it can still explode
        // later once Primed is set.
        if (Primed)
        {
            _triggered = true;

            if (EmitDamage)
            {
                // A positive radius damages everything around the object; a zero or negative
                // radius damages only the object that was hit.
                if (DamageRadius > 0)
                {
                    HelperFunctions.DamageInRadius(gameObject, DamageRadius, _damagesPlayer && !shouldDefuse);
                }
                else if (hitObject != null)
                {
                    // The hit object is skipped only when it is the player and the blast has been
                    // defused; any other object is always damaged.
                    if (_damagesPlayer || !hitObject.CompareTag("Player"))
                    {
                        hitObject.transform.SendEvent(new DamageInteractionEvent(this, DamageType.Projectile, 1, DeathType.Damage, Vector3.zero, 0, false, NPCElement.EnemyType.Unknown));
                        hitObject.transform.SendEvent(new KnockbackInteractionEvent(this, 0, transform.forward, DeathType.Damage));
                        var npc = hitObject.GetComponent<NPCElement>();
                        if (npc != null && npc.EnemyTypeValue == NPCElement.EnemyType.BuzzKill)
                        {
                            SuperLuckyRecordManager.Instance.ProfileStats.TotalBuzzkillOnBuzzkillKills.Increment(1);
                            if (SuperLuckyRecordManager.Instance.ProfileStats.TotalBuzzkillOnBuzzkillKills.GetValue() >= 1)
                            {
                                var achievementHandler = TypeRegistry.Resolve<IAchievementHandler>();
                                achievementHandler.UnlockAchievement(87.ToString());
                            }
                        }
                    }
                }
            }

            // When _damagesPlayer is still true, or no defused effect is named, shouldDefuse picks
            // between the defused and normal effects. Otherwise the defused effect always plays.
            if (_damagesPlayer || string.IsNullOrEmpty(DiffusedSplodeEffect))
            {
                if (!shouldDefuse)
                {
                    EffectUtil.PlayEffect(this, SplodeEffect);
                }
                else
                {
                    EffectUtil.PlayEffect(this, DiffusedSplodeEffect);
                }
            }
            else
            {
                EffectUtil.PlayEffect(this, DiffusedSplodeEffect);
            }

            // With no NPC, the exploding object itself is destroyed.
            if (NPC != null)
            {
                if (ProjectilePunchAsDeath)
                {
                    ProjectilePunch.PunchNPC(this, NPC, -NPC.transform.forward, true, 1.0f);
                }
                else
                {
                    NPC.Die(DeathType.Self);
                }
            }
            else
            {
                Destroy(gameObject);
            }
        }
    }

    void OnStateChange(NPCStateChangedEvent e)
    {
        if (_triggered)
        {
            return;
        }

        // Stun and death count as defused explosions, so a radius blast from them spares the
        // player.
        if (NPC.State == NPCState.Stunned || NPC.State == NPCState.Dying)
        {
            Splode(null, true);
        }
    }

    void OnCollisionEnter(Collision collision)
    {
        if (collision.collider.CompareTag("Player"))
        {
            if (CanBeJumpedOnToDiffuse && CanPlayerDiffuseThis(collision.contacts[0].normal, collision.transform.GetComponentInParent<PlayerController>()))
            {
                _damagesPlayer = false;
                DoDefuseReward();
            }
            Splode(collision.transform.gameObject);
        }

        // For player contacts, the call above has already fired whenever it could, so the call
        // below only matters for other contacts. It runs under the same once-only and safety-delay
        // guards.
        if (OnlyExplodeOnPlayerContact)
            return;

        Splode(collision.gameObject, true);
    }

    bool CanPlayerDiffuseThis(Vector3 normal, PlayerController player)
    {
        // A landing counts as being on top if the contact normal points downward by more than 0.2,
        // or if the player is above the NPC's origin plus YOffsetForDiffuse. Example: with the NPC
        // at y 1.0 and an offset of -0.1, a player at y 0.95 defuses it.
        if (normal.y < -0.2)
        {
            return true;
        }
        if (player.Position.y > transform.position.y + YOffsetForDiffuse)
        {
            return true;
        }

        return false;
    }

    void OnSwipeInteraction(SwipeInteractionEvent e)
    {
        _damagesPlayer = false;
        Splode(e.SourceObject);
    }

    void OnPlayerCollision(Melbetix.SuperLucky.Gameplay.Player.PlayerCollisionEvent e)
    {
        if (CanBeJumpedOnToDiffuse && CanPlayerDiffuseThis(e.HitNormal, e.Controller))
        {
            _damagesPlayer = false;
            DoDefuseReward();
            // Defusing through this collision event also bounces the player off the creature.
            e.Controller.BounceOffCreature();
        }
        Splode(e.Controller.gameObject);
    }

    void OnBallHit(BallHitEvent e)
    {
        if (ExplodeOnBallContact)
        {
            Splode(e.Ball.gameObject);
        }
    }

    void Start()
    {
        Events.RegisterEventHandler<NPCStateChangedEvent>(OnStateChange);
        Events.RegisterEventHandler<Melbetix.SuperLucky.Gameplay.Player.PlayerCollisionEvent>(OnPlayerCollision);
        Events.RegisterEventHandler<SwipeInteractionEvent>(OnSwipeInteraction);
        Events.RegisterEventHandler<BallHitEvent>(OnBallHit);

        // Opens the safety window during which Splode does nothing.
        _vulnerableTime = Time.time + SafetyDelay;

        var rigid = GetComponentInParent<Rigidbody>();
        if (rigid != null)
        {
            _initialVelocity = rigid.velocity;
        }
    }
}
