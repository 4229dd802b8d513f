/*
 * Checks a progress condition against the record manager's global blackboard, and reduces a list
 * of such conditions to one yes or no.
 */
using System;
using System.Collections.Generic;
using Melbetix.SuperLucky.Records;

namespace Melbetix.SuperLucky.Gameplay.GameProgress
{
    // A condition on the game's progress: a global blackboard flag that must be set (or must not be).
    [Serializable]
    public class GameProgressRequirement
    {
        public enum GameProgressRequirementType
        {
            Blackboard
        }

        // Sent when progress changed, so requirements are checked again.
        public class GameProgressChangedEvent
        {
        }

        public GameProgressRequirementType RequirementType;
        public string RequiredBlackboardString;
        public bool RequiredBlackboardStringExists = true;

        public bool IsComplete()
        {
            // A requirement with no key is treated as met.
            if (string.IsNullOrEmpty(RequiredBlackboardString))
            {
                return true;
            }
            // Passes when the flag's bool value equals RequiredBlackboardStringExists, so with
            // that set to false it passes only while the flag is not true.
            return SuperLuckyRecordManager.Instance.GlobalBlackboard.IsBoolTrue(RequiredBlackboardString) == RequiredBlackboardStringExists;
        }

        public static bool AreAllPrerequisitesComplete(List<GameProgressRequirement> requirements)
        {
            // A null list, and null entries within it, count as met, so an empty or unset list
            // passes.
            if (requirements == null)
            {
                return true;
            }
            for (int i = 0; i < requirements.Count; i++)
            {
                if (requirements[i] != null && !requirements[i].IsComplete())
                {
                    return false;
                }
            }
            return true;
        }

        public override string ToString()
        {
            // A must-not-be-set requirement prints with "!" before its key, for example
            // "Blackboard !key".
            return RequirementType + (RequiredBlackboardStringExists ? " " : " !") + RequiredBlackboardString;
        }
    }
}
