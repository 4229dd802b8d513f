/*
 * Base for boss controllers that name their states with TStateType values. It converts each value
 * to a string with ToString and passes it to a BossBattleManager that holds the real state and
 * phase. On Start it subscribes to the manager's state changes and forwards them to an overridable
 * hook. It also picks spawn locations from the scene that match the current state and phase,
 * marking each chosen one used until OpenAllSpawnLocations clears the marks.
 */
using Melbetix.SuperLucky.Gameplay.BossBattle;
using Melbetix.SuperLucky.Gameplay.Spawners;
using Melbetix.Unity.Debug;

using System;
using System.Collections.Generic;

using UnityEngine;

namespace Melbetix.SuperLucky.Gameplay.BossBattle
{
    public abstract class NpcBossController<TStateType> : NPCControllerElement
    {
        #region Public API

        public BossBattleManager BattleManager
        {
            get { return _bossBattleManager; }
        }

        #endregion

        #region Inspector

        [SerializeField]
        private BossBattleManager _bossBattleManager;

        #endregion

        private void Start()
        {
            // An override of Initialization that does not call the base skips the event
            // registration.
            Initialization();
        }

        protected virtual void Initialization()
        {
            if (_bossBattleManager == null)
            {
                DebugMelbetix.LogError("[NpcBossController] Missing reference to BossBattleManager. Boss will not function correctly.");
                return;
            }

            _bossBattleManager.Events.RegisterEventHandler<BossBattleManager.BossStateChangedEvent>(OnBossStateChanged);
        }


        #region States

        private void OnValidate()
        {
            if (_bossBattleManager == null)
            {
                return;
            }

            // OnValidate runs in the editor, so the manager learns TStateType's valid states while
            // the scene is being edited.
            _bossBattleManager.InitValidStates(typeof(TStateType));
        }
        #endregion

        #region BombOwl State Changes

        private void OnBossStateChanged(BossBattleManager.BossStateChangedEvent e)
        {
            OnBossStateChanged_Internal(e);
        }

        protected virtual void OnBossStateChanged_Internal(BossBattleManager.BossStateChangedEvent e)
        {
        }

        #endregion Owl State Changes

        #region Boss State Control Functions

        /// <summary>
        ///     Made to be called from NPC Controller subclasses.
        /// </summary>
        /// <param name="state"></param>
        protected void GoToState(TStateType state)
        {
            // The manager matches on the ToString text, so for an enum, renaming a member changes
            // the state string it sees.
            _bossBattleManager.GoToState(state.ToString());
        }

        protected bool IsInState(TStateType state)
        {
            return _bossBattleManager.IsInState(state.ToString());
        }

        protected bool IsState(string stateString, TStateType stateType)
        {
            return (stateString == stateType.ToString());
        }

        protected BossBattleManager.BossPhase GetCurrentPhase()
        {
            return _bossBattleManager.GetCurrentPhase();
        }

        #endregion Owl State Control Functions

        #region Boss Spawning Locations

        /// <summary>
        ///     Attempt to get spawn location; if fail, return null
        /// </summary>
        /// <returns>
        ///     A GameObject of the spawn location
        /// </returns>
        protected GameObject GetSpawnLocation()
        {
            // The current state is passed as a string, so this uses the string overload. An
            // override location wins; otherwise one is chosen uniformly at random, because Range
            // with int arguments excludes its maximum.
            List<BossFightSpawnLocation> validSpawnLocations = GetValidSpawnLocations(BattleManager.GetCurrentState(), GetCurrentPhase());
            if (validSpawnLocations.Count == 0)
            {
                return null;
            }

            // Find returns the first override in scene-query order. Example: with three valid
            // locations of which one is an override, that one is always chosen.
            BossFightSpawnLocation specialSpawnLocation = validSpawnLocations.Find(x => x.BossLocationOverride);
            if (specialSpawnLocation == null)
            {
                // Spawn a random non-boss location
                int spawnIndex = UnityEngine.Random.Range(0, validSpawnLocations.Count);
                validSpawnLocations[spawnIndex].Used = true;

                return validSpawnLocations[spawnIndex].gameObject;
            }

            specialSpawnLocation.Used = true;
            return specialSpawnLocation.gameObject;
        }

        protected List<BossFightSpawnLocation> GetValidSpawnLocations(TStateType state, BossBattleManager.BossPhase phase)
        {
            return GetValidSpawnLocations(state.ToString(), phase);
        }

        protected List<BossFightSpawnLocation> GetValidSpawnLocations(string state, BossBattleManager.BossPhase phase)
        {
            // Each call searches the scene, and FindObjectsOfType returns only active objects by
            // default. A location whose phase is Invalid matches any phase.
            BossFightSpawnLocation[] spawnLocations = UnityEngine.Object.FindObjectsOfType<BossFightSpawnLocation>();
            var validPositions = new List<BossFightSpawnLocation>();

            for (var i = 0; i < spawnLocations.Length; ++i)
            {
                if (!spawnLocations[i].Used 
                    && (spawnLocations[i].ValidBossState == state))
                {
                    if (spawnLocations[i].ValidPhase == phase || spawnLocations[i].ValidPhase == BossBattleManager.BossPhase.Invalid)
                    {
                        validPositions.Add(spawnLocations[i]);
                    }
                }
            }
            return validPositions;
        }

        /// <summary>
        /// Clears the used mark on every active location so all of them can be chosen again.
        /// </summary>
        protected void OpenAllSpawnLocations()
        {
            BossFightSpawnLocation[] spawnLocations = UnityEngine.Object.FindObjectsOfType<BossFightSpawnLocation>();

            for (var i = 0; i < spawnLocations.Length; ++i)
            {
                spawnLocations[i].Used = false;
            }
        }

        #endregion Boss Spawning Locations
    }
}
