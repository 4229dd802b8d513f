/*
 * A boss-arena platform that falls when damage comes from a falling boss projectile. Its Invalid
 * flag and Neighbors list are read by ButtonsBossPlatformTargetProvider to choose targets.
 */
using Melbetix.Events;
using Melbetix.SuperLucky.Interactions;
using Melbetix.SuperLucky.Gameplay.BossBattle;
using Melbetix.SuperLucky.Gameplay.Player;
using UnityEngine;

namespace Melbetix.SuperLucky.Gameplay.Platforms 
{
  public class ButtonsBossPlatform : Element
  {
    /// <summary>
    /// Set only by Fall and never cleared here, so a fallen platform stays invalid.
    /// </summary>
    public bool Invalid;

    public ButtonsBossPlatform[] Neighbors;

    [SerializeField]
    private Animator _animator;

    private void Reset()
    {
      _animator = GetComponentInChildren<Animator>();
    }

    private void Start()
    {
      Events.RegisterEventHandler<DamageInteractionEvent>(OnDamage);
    }

    private void Fall()
    {
      Invalid = true;

      if (_animator != null)
      {
        _animator.SetBool("ShouldFall", true);
        _animator.SetTrigger("Fall");
      }
    }

    /// <summary>
    /// Other damage sources are ignored.
    /// </summary>
    private void OnDamage(DamageInteractionEvent e)
    {
      if (e.SourceObject != null && e.SourceObject.GetComponent<BossProjectileFalling>() != null)
      {
        Fall();
      }
    }
  }
}
