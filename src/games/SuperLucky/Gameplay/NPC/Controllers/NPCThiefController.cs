using System.Collections.Generic;
using Melbetix;
using Melbetix.SuperLucky.Gameplay.Pickups;
using Melbetix.SuperLucky.Gameplay.Player;
using Melbetix.SuperLucky.Interactions;
using UnityEngine;

/// <summary>
/// "Mob_WalkBeetle" is an example of a "Thief" prefab.
/// Upon seeing a player, targets nearby coins.<br />
/// Requires some NPCVisualElement States:
/// - AttackState: this is the animation to use while moving
/// - TargetState: this is the animation to use when frightened by player
/// </summary>
public class NPCThiefController : NPCControllerElement
{
    /// <summary>
    /// Key passed to MappedTransformDictionary.GetList to fetch the list of coin transforms this
    /// thief scans.
    /// </summary>
    public string CoinTransformList = "coin";
    /// <summary>
    /// Limits how often FindNearestCoin runs while no coin is targeted; at 0.5, a scan happens at
    /// most twice per second.
    /// </summary>
    public float MinimumCoinCheckInterval = 0.5f;
    /// <summary>
    /// FindNearestCoin compares this value squared, so 10 allows coins up to 100 in squared
    /// distance.
    /// </summary>
    public float MaximumCoinDistance = 10.0f;
    /// <summary>
    /// When set, the thief enters its disappearing countdown once fleeing runs out or it nears an
    /// edge.
    /// </summary>
    public bool DisappearsAfterCollecting;
    public float CoinCollectDistance = 2.0f;
    public float CoinSpawnRadius = 1.0f;
    public float CoinLaunchRadius = 3.0f;
    public float MinimumCoinLaunchSpeed = 16.0f;
    public float DisappearDuration = 1.0f;

    /// <summary>
    /// Refilled on every frame a coin is targeted, so the flee countdown only starts once no coin
    /// is in range.
    /// </summary>
    public float MaximumFleeDuration = 2.0f;
    public float RunSpeed = 6.0f;

    private List<MappedTransform> _coins;

    private float _nextCheck;

    #region NPC related variables
    /// <summary>
    /// Running total of coin value taken; OnStateChange scatters this many coins on death.
    /// </summary>
    private int _coinsStolen;

    private bool _disappearing;

    private float _disappearRemaining;

    private float _fleeRemaining;

    private MappedTransform _nearestCoin;

    #endregion

    /// <summary>
    /// Linear scan for the closest active coin within MaximumCoinDistance, using squared distances.
    /// With coins 3 and 12 units away and a maximum of 10, 9 &lt; 100 picks the first and 144 is
    /// skipped. If none qualifies, _nearestCoin stays null.
    /// </summary>
    private void FindNearestCoin() {
        if(_coins == null) {
            _coins = MappedTransformDictionary.GetList(CoinTransformList);
        }
        _nearestCoin = null;
        float minimumDistance = MaximumCoinDistance * MaximumCoinDistance;
        MappedTransform candidate = null;
        for(int i = 0; i < _coins.Count; i++) {
            MappedTransform coin = _coins[i];
            if(coin == null) {
                continue;
            }
            if(!coin.gameObject.activeInHierarchy) {
                continue;
            }
            float dist = (coin.transform.position - transform.position).sqrMagnitude;
            if(dist < minimumDistance) {
                candidate = coin;
                minimumDistance = dist;
            }
        }

        if(candidate != null) {
            _nearestCoin = candidate;
        }
    }

    #region NPC event handling

    /// <summary>
    /// Only a Dying state with a positive total spawns physical coins, one unit above the thief;
    /// the total is then zeroed so a repeated Dying event spawns nothing more.
    /// </summary>
    private void OnStateChange(NPCStateChangedEvent e) {
        if(e.NPC.State == NPCState.Dying && _coinsStolen > 0) {
            EffectUtil.ExplodePrefabFromArea(
                "Collectable/PhysicalCoin",
                _coinsStolen,
                transform.position + Vector3.up * 1.0f,
                CoinSpawnRadius,
                CoinLaunchRadius,
                true,
                MinimumCoinLaunchSpeed
            );
            _coinsStolen = 0;
        }
    }

    #endregion

    #region MonoBehaviour callbacks

    private void Start() {
        Events.RegisterEventHandler<NPCStateChangedEvent>(OnStateChange);
        _coins = MappedTransformDictionary.GetList(CoinTransformList);
    }

    #endregion

    #region NPCControllerElement implementation

    /// <summary>
    /// Runs one of three branches: the disappearing countdown, chasing coins or fleeing while a
    /// target exists, or passive behaviour with no target.
    /// </summary>
    public override void DoUpdate(float deltaTime) {
        if(_disappearing) {
            _disappearRemaining -= Time.deltaTime;
            if(_disappearRemaining <= 0) {
                // The stolen total is cleared first, so OnStateChange has nothing to scatter when
                // the thief vanishes rather than being killed.
                _coinsStolen = 0;
                NPC.KillScoreEnabled = false;
                NPC.BeginDying(DeathType.Squished);
                NPCVisualElement visual = NPC.Visual;
                if(visual != null) {
                    visual.TriggerSquish();
                }
                // Die is called one second after BeginDying through a delayed action on this
                // component.
                HelperFunctions.DelayAction(this, () => NPC.Die(DeathType.Squished, DamageType.Default), 1.0f);
            } else {
                //Still given choice - look at player
                if(NPC.Target != null) {
                    Vector3 targetHeading = NPC.Target.transform.position - transform.position;
                    // Flattening the heading keeps the rotation about the vertical axis. The zero
                    // check skips LookRotation when the target is directly above, below or on the
                    // thief.
                    targetHeading.y = 0.0f;
                    if(targetHeading.sqrMagnitude > 0) {
                        NPC.ActiveMotor.Rotation = Quaternion.LookRotation(targetHeading);
                    }
                }
            }
        } else {
            if(NPC.Target != null) {
                // Target coins!
                if(_nearestCoin == null && Time.time > _nextCheck) {
                    _nextCheck = Time.time + MinimumCoinCheckInterval;
                    FindNearestCoin();
                }

                if(_disappearing) {
                    NPC.Waypoint = transform.position;
                } else if(_nearestCoin != null) {
                    NPC.Waypoint = _nearestCoin.transform.position;
                    // Squared comparison: with CoinCollectDistance 2, collection happens inside 4
                    // squared units.
                    if((_nearestCoin.transform.position - transform.position).sqrMagnitude < (CoinCollectDistance * CoinCollectDistance)) {
                        _nearestCoin.enabled = false;
                        FairyCollectable coin = _nearestCoin.GetComponent<FairyCollectable>();
                        if(coin != null) {
                            // A FairyCollectable adds its ShimmersGranted; any other coin counts
                            // as one and is destroyed.
                            _coinsStolen += coin.ShimmersGranted;
                            coin.Splode();
                        } else {
                            _coinsStolen++;
                            GameObject.Destroy(_nearestCoin.gameObject);
                        }
                        // Shows the running total, not the value of this coin alone.
                        Score.Show(_coinsStolen.ToString(), transform.position + Vector3.up, Color.red, 1.0f);
                        _nearestCoin = null;
                    }
                    _fleeRemaining = MaximumFleeDuration;
                } else {
                    // Sets the waypoint 10 units past the thief, directly away from the target.
                    // With the target at the origin and the thief at (3,0,4), the waypoint is
                    // (3,0,4)+(0.6,0,0.8)*10 = (9,0,12).
                    NPC.Waypoint = NPC.Target.transform.position + (transform.position - NPC.Target.transform.position).normalized * 10;
                    _fleeRemaining -= Time.deltaTime;

                    if(DisappearsAfterCollecting && (_fleeRemaining <= 0 || NPC.IsCloseToEdge)) {
                        _disappearing = true;
                        _disappearRemaining = DisappearDuration;
                        NPCVisualElement visual = NPC.Visual;
                        if(visual != null) {
                            visual.TriggerTaunt();
                        }
                    }
                }

                NPC.SetTargetSpeed(RunSpeed);
                NPC.ApplyMotor(deltaTime);
            } else {
                // With no target, the thief falls back to the base passive update.
                UpdatePassive(deltaTime);
            }
        }
    }

    #endregion
}
