/*
 * Tracks the swamp boss's registered eyes and reacts each time the "eye_damaged" event arrives. If
 * some eyes are still intact it plays a hurt line. If all are damaged it either advances the
 * BossController to its next phase and runs PhaseAction, or, when no phase is left, runs the
 * defeat sequence. Phase change events raise the head into view in phase 1 and smash every
 * "boulder_spawn" breakable in phase 2. The animator's phase-change trigger fires at start, on
 * each phase change event and on defeat.
 */
using Melbetix.SuperLucky.Interactions;
using Melbetix.Unity;
using Melbetix.SuperLucky;
using System.Collections.Generic;
using Melbetix.Unity.Audio;
using UnityEngine;
using Melbetix.SuperLucky.EditorHelpers;

public class SwampMonsterController : Element
{
    public Animator Animator;
    public string PhaseChangeTrigger = "PhaseChange";
    public string DefeatMusic = "GlorpBoss_Music_Defeated";
    public string DamagePlayerEffect;
    public string PhaseAction = "shift_platforms";
    public int KillPoints = 9000;
    public float DestroyDurationAfterLethalDamage = 8.0f;
    public float CelebrationBeginDelay = 6.0f;

    [SerializeField] private float _extraRiseHeight = 2;
    [SerializeField] private float _riseDuration = 2;
    [SerializeField] private Transform _headShowPosition;
    [SerializeField] private Transform _headTransform;

    private List<BossEyeController> _eyes = new List<BossEyeController>();
    private BossController _boss;
    /// <summary>
    /// Null entries are skipped, so destroyed eyes count as damaged, and an empty list returns
    /// true.
    /// </summary>
    public bool CheckIfAllEyesAreDamage()
    {
        for (int i = 0; i < _eyes.Count; ++i)
        {
            var eye = _eyes[i];
            if (eye == null) continue;
            if (!eye.Damaged) return false;
        }
        return true;
    }

    public void RegisterEye(BossEyeController eye)
    {
        // Duplicate registrations are ignored so that each eye is counted once.
        if (_eyes.Contains(eye)) return;
        _eyes.Add(eye);
    }

    private void DoCompletion()
    {
        Game.ActiveMode.CompleteSegment(false);
    }

    private void OnEyeDamaged()
    {
        if (CheckIfAllEyesAreDamage())
        {
            // Check if boss should change phase
            bool bossChangePhase = _boss.NextPhase();

            // A true result from NextPhase is taken as the boss moving on to another phase. False
            // is taken as the last phase being cleared.
            if (bossChangePhase)
            {
                EffectUtil.PlayEffect(this, "Glorp_Vox_HurtLastEye");
                // Change phase
                _boss.DoStandaloneAction(PhaseAction);
            }
            else
            {
                if (Animator != null)
                {
                    Animator.SetTrigger(PhaseChangeTrigger);
                }
                EffectUtil.PlayEffect(this, "Glorp_Vox_Defeat");
                Events.SendEvent(new BossPhaseChangedEvent(_boss));
                // The boss is destroyed after DestroyDurationAfterLethalDamage (8 s by default),
                // while segment completion runs through StaticCoroutine after
                // CelebrationBeginDelay (6 s). The two timers are independent of each other.
                Destroy(_boss.gameObject, DestroyDurationAfterLethalDamage);
                MelbetixAudio.PostEvent(DefeatMusic);
                StaticCoroutine.Do(DoCompletion, CelebrationBeginDelay);

                Score.IncrementScore(KillPoints);
            }
        }
        else
        {
            EffectUtil.PlayEffect(this, "Glorp_Vox_HurtEye");
        }
    }

    private void OnBossPhaseChange(BossPhaseChangedEvent e)
    {
        if (e.Boss.CurrentPhase == 1)
        {
            // The head follows a three-point spline over _riseDuration: from where it is, up to
            // _extraRiseHeight above the show position, then down onto that position.
            Go.to(_headTransform, _riseDuration, new GoTweenConfig().positionPath(new GoSpline(new[]{
                _headTransform.position,
                _headShowPosition.position + Vector3.up * _extraRiseHeight,
                _headShowPosition.position
            })));
        }
        else if (e.Boss.CurrentPhase == 2)
        {
            var list = MappedTransformDictionary.GetExistingList("boulder_spawn");
            if (list != null)
            {
                for (int i = 0; i < list.Count; ++i)
                {
                    var c = list[i];
                    if (c != null)
                    {
                        BossSmashingTentacleController.SmashBreakable(c.transform);
                    }
                }
            }
        }
        if (Animator != null)
        {
            Animator.SetTrigger(PhaseChangeTrigger);
        }
    }

    private void Start()
    {
        // OnEyeDamaged uses _boss, which is looked up here.
        _boss = this.FindComponent<BossController>();
        Events.RegisterEventHandler("eye_damaged", OnEyeDamaged);
        Events.RegisterEventHandler<BossPhaseChangedEvent>(OnBossPhaseChange);

        if (Animator != null)
        {
            Animator.SetTrigger(PhaseChangeTrigger);
        }
    }
}
