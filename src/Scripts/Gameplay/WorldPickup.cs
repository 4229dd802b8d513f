/*
 * A collectible that spins and, when the player touches it, a ball hits it, or a companion
 * collector reaches it, applies its PickupEffect, plays two optional extra effects and destroys
 * itself after a delay. Burrow-exclusive pickups ignore all three routes. The _triggered flag
 * makes collection one-shot per instance. Static helpers build pooled coin flyoffs and apply
 * effects by kind. After handling an effect, DoEffect sends a WorldPickupCollectedEvent to the
 * player when there is one. The last flyoff created is kept in a static field shared by all
 * instances, so a caller can update that same flyoff after DoEffect returns.
 */
using System.Collections;
using System.Linq;
using Melbetix.Data;
using Melbetix.Events;
using Melbetix.SuperLucky.Effects;
using Melbetix.SuperLucky.Gameplay.Burrow;
using Melbetix.SuperLucky.Gameplay.MineCartSystem;
using Melbetix.SuperLucky.Gameplay.Npc.Companion;
using Melbetix.SuperLucky.Gameplay.Player;
using Melbetix.SuperLucky.Records;
using Melbetix.Unity;
using Melbetix.Unity.Audio;
using Melbetix.Unity.Debug;
using UnityEngine;

namespace Melbetix.SuperLucky.Gameplay.Pickups
{
  [System.Obsolete("Use Trinket instead.")]
  [AddComponentMenu("")]
  public class WorldPickup : TriggerOnPlayerTrigger
  {
    [SerializeField]
    private PickupEffect _pickupEffect;

    [SerializeField]
    private float _effectValue = 1;

    [SerializeField]
    private float _destroyDelay;

    [SerializeField]
    private Transform _transformToRotate;

    /// <summary>
    /// Accumulated spin angle in degrees, wrapped back below 360.
    /// </summary>
    private float localAngle;

    [SerializeField]
    private bool _spins = true;

    public const int ShimmersForNewLife = 100;

    public const int AddHealthScore = 50;

    public const int AddLifeScore = 1000;

    public const int AddCoinScore = 100;

    /// <summary>
    /// Degrees per second, which is one full turn every 2 seconds.
    /// </summary>
    public const float SpinSpeed = 180.0f;

    public bool MakesPlayerHappy;

    public string ExtraEffect1, ExtraEffect2;

    /// <summary>
    /// Static flag that the next AddLife effect reads and clears, showing that life as new in the
    /// hover UI.
    /// </summary>
    private static bool _addingLifeFromShimmers;

    private bool _triggered;

    /// <summary>
    /// Last flyoff made by either CreateCoinFlyoff overload, or null when creation failed.
    /// </summary>
    private static UICoinCount _hackLastFlyoff;
    private static bool _hackNoFlyoff;

    private void Update()
    {
      if (_spins)
      {
        localAngle += SpinSpeed * Time.deltaTime;

        // Example: 350 + 180 * 0.1 = 368, which wraps to 8.
        if (localAngle > 360.0f)
        {
          localAngle -= 360.0f;
        }

        var rot = Quaternion.AngleAxis(localAngle, Vector3.up);

        // Rotates the assigned child when there is one; otherwise rotates this object itself.
        if (_transformToRotate != null)
        {
          _transformToRotate.localRotation = rot;
        }
        else
        {
          transform.localRotation = rot;
        }
      }
    }

    private void Start()
    {
      this.RegisterEventHandler<BallHitEvent>(OnBallHit);
      this.RegisterEventHandler<Player.PlayerCollisionEvent>(OnPlayerCollision);

      // Looked up from children at Start, which replaces any value set in the inspector.
      _burrowPickup = GetComponentInChildren<CollectPickupOnBurrowInteraction>();
    }

    private void OnPlayerCollision(Player.PlayerCollisionEvent e)
    {
      OnPlayerEnter(e.Controller);
    }

    private void PlayEffects()
    {
      EffectUtil.PlayEffect(this, ExtraEffect1);
      EffectUtil.PlayEffect(this, ExtraEffect2);
    }

    [SerializeField]
    private CollectPickupOnBurrowInteraction _burrowPickup;

    protected override void OnPlayerEnter(PlayerController player)
    {
      if (_burrowPickup != null && _burrowPickup.BurrowExclusivePickup)
      {
        return;
      }

      DoPickup(player, false);
    }

    /// <summary>
    /// A ball hit credits the singleton player.
    /// </summary>
    private void OnBallHit(BallHitEvent e)
    {
      if (_burrowPickup != null && _burrowPickup.BurrowExclusivePickup)
      {
        return;
      }

      DoPickup(PlayerController.Instance, false);
    }

    /// <summary>
    /// The prefab comes from the object passed in, then the named override, then the default UI
    /// path. Returns null when that prefab is missing or the pool gives no instance. The scale is
    /// applied uniformly to the pooled instance.
    /// </summary>
    private static UICoinCount CreateBaseCoinFlyoff(Vector3 position, float scale = 1, string prefabOverride = null, GameObject coinFlyoffPrefab = null)
    {
      if (coinFlyoffPrefab == null)
      {
        coinFlyoffPrefab = GameDB.GetPrefab(string.IsNullOrEmpty(prefabOverride) ? "UI/UICoinCountFlyoff" : prefabOverride);
        if (coinFlyoffPrefab == null)
        {
          return null;
        }
      }

      var instance = LimitedPrefabPool.GetPooledObject(coinFlyoffPrefab, position, Quaternion.identity);

      if (instance != null)
      {
        instance.transform.localScale = Vector3.one * scale;
        return instance.GetComponentInChildren<UICoinCount>();
      }
      else
      {
        return null;
      }
    }

    /// <summary>
    /// The text and number overloads differ only in which field of the flyoff they set.
    /// </summary>
    public static void CreateCoinFlyoff(Vector3 position, string text, float scale = 1, string prefabOverride = null, GameObject prefabObjectOverride = null)
    {
      var coin = CreateBaseCoinFlyoff(position, scale, prefabOverride, prefabObjectOverride);
      if (coin != null)
      {
        _hackLastFlyoff = coin;
        coin.AssignedText = text;
      }
      else
      {
        _hackLastFlyoff = null;
        return;
      }
    }

    public static void CreateCoinFlyoff(Vector3 position, int number, float scale = 1, string prefabOverride = null, GameObject prefabObjectOverride = null)
    {
      var coin = CreateBaseCoinFlyoff(position, scale, prefabOverride, prefabObjectOverride);
      if (coin != null)
      {
        _hackLastFlyoff = coin;
        coin.AssignedNumber = number;
      }
      else
      {
        _hackLastFlyoff = null;
        return;
      }
    }

    private static IEnumerator RepeatCoinEffect(Transform origin, int howManyTimes, bool destroyOrigin, bool special, GameObject countOverride)
    {
      DoEffect(special ? PickupEffect.AddSpecialCoin : PickupEffect.AddCoin, origin, countOverride: countOverride);

      var flyoff = _hackLastFlyoff;

      var scaleIn = flyoff.GetComponent<ScaleTo>();
      yield return new WaitForSeconds(0.1f);
      for (var i = 1; i < howManyTimes; ++i)
      {
        _hackNoFlyoff = true;
        DoEffect(special ? PickupEffect.AddSpecialCoin : PickupEffect.AddCoin, origin, countOverride: countOverride);
        if (flyoff != null)
        {
          if (special)
          {
            flyoff.AssignedNumber = 0;
            flyoff.AssignedText = CalculateSpecialCoinTallyText();
          }
          else
          {
            flyoff.AssignedNumber = SuperLuckyRecordManager.Instance.LevelStats.TotalCoins.GetIntValue();
          }
          flyoff.UpdateText(false);
          if (scaleIn != null)
          {
            // Each repeat grows the flyoff: at i 3 it scales to 1.3, then toward 1.43.
            float scale = 1 + ((float) i * 0.1f);
            scaleIn.DoScale(scale, scale * 1.1f);
          }
        }

        yield return new WaitForSeconds(0.1f);
      }
      if (destroyOrigin)
      {
        Destroy(origin.gameObject);
      }
    }
    
    public static void CreateShimmerFlyoff(Vector3 position)
    {
      var shimmer = PrefabManager.Instance.CreateObject(PrefabManager.PrefabType.CollectableStar, position);
      // The message is deferred by 0.01 s. It makes the star handle OnTriggerEnter with the
      // player's body collider, as if the player had touched it.
      StaticCoroutine.Do(() => shimmer.SendMessage("OnTriggerEnter", PlayerController.Instance.BodyCollider), 0.01f);
    }

    private static string CalculatePlaythroughName()
    {
      return SceneUtility.GetSceneName() + "_last_playthrough";
    }
    
    private static string CalculateTallyName()
    {
      return SceneUtility.GetSceneName() + "_special_count";
    }

    public static int CalculateSpecialTally()
    {
      throw new System.NotImplementedException(
        "This class is no longer used. If needed, re-implement with the new system.");
    }

    public static int CalculateSpecialCoinsRemaining()
    {
      var collected = CalculateSpecialTally();
      var overall = CoinTally.Instance.GetSpecialCoinsForScene(SceneUtility.GetSceneName());
      return Mathf.Max(overall - collected, 0);
    }
    
    public static string CalculateSpecialCoinTallyText(int ofSize = 4)
    {
      var collected = CalculateSpecialTally();
      var overall = CoinTally.Instance.GetSpecialCoinsForScene(SceneUtility.GetSceneName());
      return $"{collected}<size={ofSize}><sup>of</sup></size>{overall}";
    }

    /// <summary>
    /// effectValue is used only by AddScore, rounded so that 2.6 grants 3. countOverride is used
    /// only by AddHealth.
    /// </summary>
    public static void DoEffect(PickupEffect effect, Transform origin, float effectValue = 1, GameObject countOverride = null)
    {
      var player = PlayerController.Instance;
      switch (effect)
      {
        case PickupEffect.AddCoin:
        case PickupEffect.AddSpecialCoin:
          throw new System.NotImplementedException(
            "This method is no longer used, and this class is deprecated. If needed, re-implement with the new system.");
        case PickupEffect.AddEnergy:
          EffectUtil.PlayCenteredEffect(origin, "Collect Purple Coin");
          break;
        case PickupEffect.CompleteLevelObjective:
          EffectUtil.PlayEffect(origin, "Collect Key");
          break;
        case PickupEffect.AddHealth:
          var addedHealth = false;
          if (player != null)
          {
            addedHealth = player.Health.AddHealth(1);
            if (addedHealth)
            {
              EffectUtil.PlayCenteredEffect(origin, "Collect Health");
            }
          }
          // Score is granted even when health was already full and nothing was added. The flyoff
          // appears one unit above the pickup only when health was added and an override prefab
          // was given.
          Score.Grant(AddHealthScore, origin.position);

          if (addedHealth && countOverride != null)
          {
            CreateCoinFlyoff(origin.position + Vector3.up, 1, prefabObjectOverride: countOverride);
          }

          break;
        case PickupEffect.AddLife:
          var isNewLife = false;
          if (_addingLifeFromShimmers)
          {
            _addingLifeFromShimmers = false;
            isNewLife = true;
          }
          // The life count rises whether or not a player exists.
          SuperLuckyRecordManager.Instance.ProfileStats.TotalLives.Increment();
          MelbetixAudio.PostEventAt("LifePickup", origin.position);

          if (player != null)
          {
            EffectUtil.PlayEffect(player, "Vox_1upCollect");
          }

          // The level-up effect plays at the lives counter only when an object with the ui_lives
          // tag exists.
          var uiLives = UniqueTag.GetTransform("ui_lives");
          if (uiLives != null)
          {
            Effect.Play("Player/Level_Up_03", null, uiLives.position);
          }

          if (UIPlayerHover.Instance != null)
          {
            UIPlayerHover.Instance.ShowNewLife(isNewLife);
          }
          break;
        case PickupEffect.CollectVRPower:
          DebugMelbetix.LogError("TODO: Implement this if we're going to use it.");
          break;
        case PickupEffect.FoxBerry:
          EffectUtil.PlayEffect(player, "Vox_foxberry_pickup");
          break;
        case PickupEffect.AddScore:
          Score.Grant(Mathf.RoundToInt(effectValue), origin.position);
          break;
        case PickupEffect.AddCompanion:
          break;
        case PickupEffect.MineCartBoost:
          var cartBoostTrigger = origin.gameObject.FindComponent<MineCartBoostTrigger>();
          if (cartBoostTrigger != null)
          {
          }
          break;
      }
      if (player != null)
      {
        player.Events.SendEvent(new WorldPickupCollectedEvent(effect));
      }
    }
    
    /// <summary>
    /// The effect needs a player, but the extra effects and the delayed destroy run regardless.
    /// Calls during the _destroyDelay window do nothing, because _triggered is already set.
    /// </summary>
    public void DoPickup(PlayerController player, bool fromBlock)
    {
      if (!_triggered)
      {
        if (player != null)
        {
          DoEffect(_pickupEffect, transform, _effectValue);
        }

        _triggered = true;
        PlayEffects();

        Destroy(gameObject, _destroyDelay);

        if (MakesPlayerHappy)
        {
          player.DoEmotion(PlayerVisualController.Emotion.Happy);
        }
      }
    }

    /// <summary>
    /// Only colliders carrying a CompanionCollectorElement collect. The completion event goes both
    /// to the companion's collider and to the player.
    /// </summary>
    protected override void OnCompanionEnter(PlayerController player, Collider companionCollider)
    {
      if(companionCollider.gameObject.GetComponent<Npc.Companion.CompanionCollectorElement>() != null)
      {
        if (_burrowPickup != null && _burrowPickup.BurrowExclusivePickup)
        {
          return;
        }
        DoPickup(player, false);
        companionCollider.SendEvent(new PlayerCompanionCollectionCompletedEvent(this));
        PlayerController.Instance.SendEvent(new PlayerCompanionCollectionCompletedEvent(this));
      }
    }
  }
}
