/*
 * Inspector data for a boss-fight spawn point: which boss state and phase it serves, an override
 * flag, and a hidden Used flag.
 */
using Melbetix.SuperLucky.Gameplay.BossBattle;
using UnityEngine;

namespace Melbetix.SuperLucky.Gameplay.Spawners {
    public class BossFightSpawnLocation : MonoBehaviour {
        public string ValidBossState;
        public BossBattleManager.BossPhase ValidPhase = BossBattleManager.BossPhase.Invalid;
        public bool BossLocationOverride;

        [HideInInspector]
        public bool Used;
    }
}
