/*
 * Chooses which boss-arena platform an attack targets. Start wraps each non-null platform in a
 * TargetInfo, and GetTargetTransform returns null until then. Both modes skip platforms that have
 * fallen or are gone, and those chosen within _targetUseCooldown seconds. They then pick the
 * lowest score with random jitter and mark the winner as used. The result is null when no platform
 * qualifies.
 */
using System.Collections.Generic;
using UnityEngine;
using Melbetix.SuperLucky.Gameplay.Player;
using Melbetix.SuperLucky.Gameplay.BossBattle;

namespace Melbetix.SuperLucky.Gameplay.Platforms
{
  public class ButtonsBossPlatformTargetProvider : TargetProvider
  {
    public enum SortingMode
    {
      ByFewestNeighbors,
      ByClosestToPlayer
    }

    private class TargetInfo
    {
      public ButtonsBossPlatform Platform;

      /// <summary>
      /// A value of -1 means never used, so WasUsedWithin stays false until MarkUsed is called.
      /// </summary>
      private float _lastUsed = -1;

      public TargetInfo(ButtonsBossPlatform platform)
      {
        Platform = platform;
      }

      public bool IsValid()
      {
        return Platform != null && !Platform.Invalid;
      }

      /// <summary>
      /// Counts neighbors that still exist and have not fallen. The platform's own validity is
      /// checked separately by IsValid.
      /// </summary>
      public int CountValidNeighbors()
      {
        if (Platform == null)
        {
          return 0;
        }

        var count = 0;
        for (var i = 0; i < Platform.Neighbors.Length; ++i)
        {
          var neighbor = Platform.Neighbors[i];
          if (neighbor == null || neighbor.Invalid)
          {
            continue;
          }
          ++count;
        }
        return count;
      }

      public void MarkUsed()
      {
        _lastUsed = Time.time;
      }

      /// <summary>
      /// With a duration of 2 and use at time 10, this is true at 11.5 and false from 12 on.
      /// </summary>
      public bool WasUsedWithin(float duration)
      {
        return _lastUsed >= 0 && (Time.time - _lastUsed) < duration;
      }
    }

    [SerializeField]
    private List<ButtonsBossPlatform> _platforms = new List<ButtonsBossPlatform>();

    private List<TargetInfo> _targets;

    /// <summary>
    /// Jitter range added to each score. In closest mode it is in squared distance units, because
    /// scores use sqrMagnitude.
    /// </summary>
    [SerializeField]
    private float _randomization;

    [SerializeField]
    private SortingMode _sortingMode;

    [SerializeField]
    private float _targetUseCooldown = 2;

    private Transform GetTargetByClosestToPlayer()
    {
      TargetInfo best = null;
      float bestDistance = 0;
      var playerPosition = PlayerController.Instance.Position;
      for (var i = 0; i < _targets.Count; ++i)
      {
        var target = _targets[i];
        if (!target.IsValid() || target.WasUsedWithin(_targetUseCooldown))
        {
          continue;
        }
        // Example: squared distances 9 and 10 with _randomization 2 can swap order. Ties keep the
        // earlier list entry, because the comparison is strict.
        var distance = (target.Platform.transform.position - playerPosition).sqrMagnitude + Random.Range(-_randomization, _randomization);
        if (best == null || distance < bestDistance)
        {
          best = target;
          bestDistance = distance;
        }
      }

      if (best != null)
      {
        best.MarkUsed();
        return best.Platform.transform;
      }
      return null;
    }

    private Transform GetTargetByFewestNeighbors()
    {
      TargetInfo best = null;
      int bestCount = 0;
      for (var i = 0; i < _targets.Count; ++i)
      {
        var target = _targets[i];
        if (!target.IsValid() || target.WasUsedWithin(_targetUseCooldown))
        {
          continue;
        }
        // The jitter is rounded, so values below 0.5 never change the count, and a value of 1
        // shifts it by -1, 0 or 1.
        var count = target.CountValidNeighbors() + Mathf.RoundToInt(Random.Range(-_randomization, _randomization));
        if (best == null || count < bestCount)
        {
          best = target;
          bestCount = count;
        }
      }

      if (best != null)
      {
        best.MarkUsed();
        return best.Platform.transform;
      }
      return null;
    }

    public override Transform GetTargetTransform()
    {
      if (_targets == null)
      {
        return null;
      }
      
      switch (_sortingMode)
      {
        case SortingMode.ByFewestNeighbors:
          return GetTargetByFewestNeighbors();
        case SortingMode.ByClosestToPlayer:
        // Any other mode value falls back to closest-to-player.
        default:
          return GetTargetByClosestToPlayer();
      }
    }

    private void Start()
    {
      // Null entries are dropped here. Platforms destroyed later still fail IsValid through the
      // Platform null check.
      _targets = new List<TargetInfo>(_platforms.Count);

      for (var i = 0; i < _platforms.Count; ++i)
      {
        var platform = _platforms[i];
        if (platform == null)
        {
          continue;
        }
        _targets.Add(new TargetInfo(platform));
      }
    }
  }
}
