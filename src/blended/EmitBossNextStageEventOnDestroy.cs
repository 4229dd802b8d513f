/*
 * When destroyed, sends a BossNextStageEvent carrying BossName through GlobalEvents, and skips
 * sending if no GlobalEvents instance exists.
 */
using Melbetix.Unity.Events;
using UnityEngine;

public class EmitBossNextStageEventOnDestroy : MonoBehaviour
{
 public string BossName;
 private void OnDestroy()
 {
  if (GlobalEvents.HasInstance)
  {
   GlobalEvents.Node.SendEvent(new BossNextStageEvent(this.BossName));
  }
 }
}
